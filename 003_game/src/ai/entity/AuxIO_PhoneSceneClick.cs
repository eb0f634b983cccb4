/*
 * Reads Unity touches as up to four pointer slots and raises push, release and click events for
 * each. Activity on touch index 0 becomes a Move operation aimed at a world point. Each Tick runs
 * the ticker heap, stamps the entity's frame, updates every touch slot and refreshes camera data
 * from SceneCenter. When any touch exists, it also writes the Move operation into the entity's
 * OperationCollection. Down, up and click are stored as frame numbers compared with the current
 * frame, so each counts only in its own frame, while hold stays true until release. SetEntity must
 * come before Tick, which reads the entity's time, operations and navigation scene.
 */
using game.cam;
using game.manager;
using game.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.events;
using pure.utils.input;
using UnityEngine;
using System.Collections.Generic;

namespace game.ai.entity
{
    public class AuxIO_PhoneSceneClick : IAuxIO, IAuxInternalTick
    {
        public AuxIO_PhoneSceneClick(TouchEvent e) {_events = e;}
        private          IModelEntity        _entity;
        private const    int                 MAX_TOUCH = 4;
        /// <summary>
        /// The longest press, in seconds of the now value passed to Tick, that still counts as a
        /// click. A 0.25 s tap clicks; a 0.35 s press does not.
        /// </summary>
        private const    float               CLICK_INTERVAL = 0.3F;
        /// <summary>
        /// Frame stamps and hold flags are indexed by touch index, not by finger id. update_touch
        /// writes them only for presses that did not start over UI.
        /// </summary>
        private readonly long[]              _mouseDown  = new long[MAX_TOUCH];
        private readonly long[]              _mouseClick = new long[MAX_TOUCH];
        private readonly long[]              _mouseUp    = new long[MAX_TOUCH];
        private readonly bool[]              _mouseHold  = new bool[MAX_TOUCH];
        /// <summary>
        /// Latch per finger id so a press reports down once, although Began, Moved and Stationary
        /// all look pressed, and a finger that moves to another touch index keeps its latch.
        /// </summary>
        private readonly HashSet<int>        _fingers    = new HashSet<int>();
        private readonly Vector3[]           _pressPosition = new Vector3[MAX_TOUCH];
        private readonly double[]            _pressTime = new double[MAX_TOUCH]; // 秒
        /// <summary>
        /// Copied from the entity each Tick; every frame stamp is compared with it.
        /// </summary>
        private long                         _currentFrame;
        private readonly TickerHeap          _heap       = new TickerHeap();
        private          ICameraOperator     _caculator  = h_move_calculators[(int)CameraViewMode.BIRD];
        private readonly OperationNotify     _notify       = new OperationNotify();
        private readonly TouchEvent          _events;
        private          CameraViewMode      _mode;
        private          Vector3             _cameraPos;
        private          Quaternion          _cameraRotate;

        ICameraOperator IAuxIO.               cameraOperator => _caculator;
        IModelEntity IAuxIO.                  entity         => _entity;
        Vector3 IAuxIO.                       cameraPosition => _cameraPos;
        Quaternion IAuxIO.                    cameraRotate   => _cameraRotate;
        TickerHeap IAuxIO.                    heap           => _heap;
        
        #region Entity
        public void SetEntity(IEntity v) {
            _entity = v as IModelEntity;
            if (_entity == null) {
                throw new System.Exception("entity must typeof IModelEntity");
            }
        }
        #endregion Entity
        private CameraViewMode vmode {
            set {
                if (_mode == value) return;
                _mode        = value;
                _caculator   = h_move_calculators[(int)value];
            }
        }

        /// <summary>
        /// Turns on Unity multi-touch so that more than one touch is reported while this IO is
        /// active.
        /// </summary>
        public void Enter() {
            Input.multiTouchEnabled = true;
        }

        /// <summary>
        /// Drops pending timers so none fire after leaving. The touch latches and frame stamps are
        /// kept.
        /// </summary>
        public void Exit() {
            _heap.Clear();
        }

        private Touch get_touch(int pointerid) {
            return Input.GetTouch(pointerid);
        }
        
        /// <summary>
        /// Order matters. _currentFrame must be set before update_touch stamps frames, and
        /// update_touch must run before mouse_move reads those stamps in the same frame.
        /// </summary>
        public void Tick(double now) {
            _heap.Execute(now);
            _currentFrame = _entity.time.frame;
            int ntouch = Input.touchCount;

            for (int i = 0; i < ntouch; i++)
                update_touch(i, now);
            update_host();
            
            // With no touches this IO writes nothing, so the Move slot keeps whatever was set
            // earlier.
            if (ntouch > 0) {
                OperationCollection opt = _entity.operation;
                if (mouse_move(out OperationVO info))
                    opt.Set(OperationCode.Move, info);            
            }
            
        }

        private void update_host() {
            ICameraControl ctr = SceneCenter.camCtrl;
            if (ctr != null) {
                vmode           = ctr.viewMode;
                _cameraPos      = ctr.position;
                _cameraRotate   = ctr.rotation;
            }
        }

        /// <summary>
        /// Finds the world point under a touch. It first raycasts into the entity's navigation
        /// scene and, on a miss, falls back to a horizontal plane through the entity's position.
        /// Example: a camera at height 10 looking straight down on an entity at height 0 gives the
        /// point 10 units along the ray. Returns false with Vector3.zero when there is no camera,
        /// no navigation scene, or the ray is parallel to the plane or points away from it.
        /// </summary>
        private bool get_world(Touch t, out Vector3 w) {
            w = Vector3.zero;
            
            // The scene's own camera is preferred; Camera.main is used when it is missing or
            // destroyed.
            Camera cam = SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.main;
            if (!cam) return false;
            
            IPhysicScene pscn = _entity.navScene;
            if (pscn == null) return false;
            
            Ray ray  = cam.ScreenPointToRay(t.position);
            if (pscn.Raycast(ray, out w, out _)) {
                return true;
            }

            Plane in_plane = new Plane(Vector3.up, _entity.position);
            if (in_plane.Raycast(ray, out float enter)) {
                w = ray.GetPoint(enter);
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// Touch indexes 4 and above are ignored, so a fifth simultaneous finger raises no events.
        /// </summary>
        private void update_touch(int pointerId, double now) {
            if (pointerId >= MAX_TOUCH) return;

            Touch    t    = get_touch(pointerId);
            // Any pressed phase counts as down only while the finger id is not latched, so Began
            // followed by Moved frames yields one Push. A finger whose Began was not seen still
            // gets one Push on its first Moved or Stationary frame.
            bool     down = (t.phase == TouchPhase.Began || t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary) && !_fingers.Contains(t.fingerId);
            TouchInfo evt;
            // 若手机同一个触电拥有多个状态包
            if (down) {
                _fingers.Add(t.fingerId);
            }
            // Releasing removes the latch, so the same finger id can press again later.
            bool     up   = (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            if (up) {
                _fingers.Remove(t.fingerId);
            }
            bool over_ui = SceneIO.IsOverUI(t.position);
            if (down) {
                // The return value is ignored. On a miss, world stays Vector3.zero and is sent as
                // is.
                get_world(t, out Vector3 world);
                // A press over UI still raises Push, marked Mediator, but sets no hold, stamps or
                // press time, so this press produces no Click.
                if (!over_ui) {
                    _mouseDown[pointerId]          = _currentFrame;
                    _mouseHold[pointerId]          = true;
                    _pressPosition[pointerId]      = world;
                    _pressTime[pointerId]          = now;
                }

                // fingerId is filled with the touch index, not Unity's finger id, so listeners see
                // the same number that indexes the slot arrays.
                evt = new TouchInfo {
                    over     = over_ui ? TouchOver.Mediator : TouchOver.Scene,
                    fingerId = pointerId,
                    phase    = TouchPhase.Began,
                    screen   = t.position,
                    touchId  = pointerId,
                    type     = TouchEventType.Push,
                    world    = world
                };
            
                _events.Invoke(evt);
            }

            if (up) {
                get_world(t, out Vector3 world);

                evt = new TouchInfo {
                    over     = over_ui ? TouchOver.Mediator : TouchOver.Scene,
                    fingerId = pointerId,
                    phase    = TouchPhase.Ended,
                    screen   = t.position,
                    touchId  = pointerId,
                    type     = TouchEventType.Release,
                    world    = world
                };
                
                _events.Invoke(evt);
                // Only a press that began off UI has a hold, so Click depends on where the press
                // started, not where it ended.
                if (_mouseHold[pointerId]) {
                    _mouseUp[pointerId] = _currentFrame;
                    // Example: pressed at now 12.00 and released at 12.20 gives 0.20, under 0.3,
                    // so Click is raised right after Release in the same frame.
                    if (now - _pressTime[pointerId] < CLICK_INTERVAL) {
                        _mouseClick[pointerId]      = _currentFrame;
                        evt.type                    = TouchEventType.Click;
                        _events.Invoke(evt);
                    }
                    
                    _mouseHold[pointerId] = false;
                }
            }
        }

        /// <summary>
        /// Always reads touch index 0 and the slot at (int)MouseKey.Left. It returns a Move only
        /// when some flag is set this frame, touch 0 is not over UI, and a world point is found.
        /// info.io can combine flags, such as Down and Hold on the press frame, or Click and Up on
        /// a quick release, since hold is cleared on release.
        /// </summary>
        private bool mouse_move(out OperationVO info) {
            Touch t = get_touch(0);
            info = default(OperationVO);
            if (is_mouse_down(MouseKey.Left))  info.io |= IOAction.Down;
            if (is_mouse_hold(MouseKey.Left))  info.io |= IOAction.Hold;
            if (is_mouse_click(MouseKey.Left)) info.io |= IOAction.Click;
            if (is_mouse_up(MouseKey.Left)) info.io    |= IOAction.Up;
            if (info.io != IOAction.None && !SceneIO.IsOverUI(t.position)) {
                if (get_world(t, out Vector3 w)) {
                    info.opcode = OperationCode.Move;
                    info.world  = w;
                    return true;
                }
            }
            
            return false;
        }
    
        private bool is_mouse_hold(MouseKey mouse) {
            return _mouseHold[(int)mouse];
        }

        /// <summary>
        /// The stamp checks are true only in the frame in which update_touch wrote the stamp.
        /// </summary>
        private bool is_mouse_up(MouseKey mouse) {
            return _mouseUp[(int)mouse] == _currentFrame;
        }

        private bool is_mouse_click(MouseKey mouse) {
            return _mouseClick[(int)mouse] == _currentFrame;
        }

        private bool is_mouse_down(MouseKey mouse) {
            return _mouseDown[(int)mouse] == _currentFrame;
        }
        #region IAuxiliary
        /// <summary>
        /// Reports the operation slots that changed since this instance's previous Flush.
        /// </summary>
        void IAuxIO.Flush() {
            _notify.Flush(_entity);
        }
        #endregion IAuxiliary

        /// <summary>
        /// Shared by every instance and indexed by the integer value of the camera view mode.
        /// </summary>
        private static readonly ICameraOperator[] h_move_calculators = {
            new CameraOperator_Bird(),
            new CameraOperator_Tps(),
            new CameraOperator_Fps()
        };
    }
}
