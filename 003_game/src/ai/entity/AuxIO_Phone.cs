/*
 * Turns raw Unity touches into push, drag, release and click events on a TouchEvent, and passes
 * taps that are not over UI to SceneIO as scene clicks. Each Tick first runs the timers on its own
 * TickerHeap. It then copies the view mode, position and rotation from the scene camera
 * controller. Finally it walks every current touch. A per-finger array keeps the last recorded
 * TouchInfo, so a later phase can be compared with it for drag deltas and the click test. Flush
 * hands the entity's operation slots to an OperationNotify, so SetEntity has to run before it.
 */
using game.cam;
using game.manager;
using game.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.events;
using pure.utils.input;
using UnityEngine;

namespace game.ai.entity
{
    public class AuxIO_Phone : IAuxIO, IAuxInternalTick
    {
        internal AuxIO_Phone(TouchEvent evt) {_events = evt;}
        private          IModelEntity        _entity;
        private readonly TouchEvent          _events;
        private readonly TickerHeap          _heap       = new TickerHeap();
        /// <summary>
        /// Indexed by Unity fingerId and holding the last recorded TouchInfo of that finger. Only
        /// ids 0 to MAX_TOUCH - 1, that is 0 to 3, get a slot.
        /// </summary>
        private readonly TouchInfo[]         _fingers    = new TouchInfo[MAX_TOUCH];
        /// <summary>
        /// Starts on the bird operator, and vmode swaps it when the camera controller reports
        /// another view mode.
        /// </summary>
        private          ICameraOperator     _caculator  = h_move_calculators[(int)CameraViewMode.BIRD];
        private readonly OperationNotify     _notify       = new OperationNotify();
        private          CameraViewMode      _mode;
        private          Vector3             _cameraPos;
        private          Quaternion          _cameraRot;

        ICameraOperator IAuxIO.               cameraOperator => _caculator;
        IModelEntity IAuxIO.                  entity         => _entity;
        Quaternion IAuxIO.                    cameraRotate   => _cameraRot;
        Vector3 IAuxIO.                       cameraPosition => _cameraPos;
        TickerHeap IAuxIO.                    heap           => _heap;
        
        /// <summary> 一般手机最大5点触控 </summary>
        
        public const int MAX_TOUCH = 4;

        public void SetEntity(IEntity v) {
            _entity = v as IModelEntity;
            if (_entity == null) {
                throw new System.Exception("entity must typeof IModelEntity");
            }
        }

        /// <summary>
        /// Write-only. An unchanged mode is skipped; otherwise the operator is looked up by the
        /// mode's integer value in h_move_calculators, so that value has to stay within the array's
        /// three entries.
        /// </summary>
        private CameraViewMode vmode {
            set {
                if (_mode == value) return;
                _mode        = value;
                _caculator   = h_move_calculators[(int)value];
            }
        }

        public void Enter() { }

        public void Exit() { }

        /// <summary>
        /// now is passed only to the ticker heap; touch handling reads Unity's Input state for the
        /// current frame.
        /// </summary>
        public void Tick(double now) {
            _heap.Execute(now);
            update_host();

            int ntouch = Input.touchCount;
            if (ntouch == 0) return;

            for (int i = 0; i < ntouch; i++)
                process_touch_at(i);
        }

        /// <summary>
        /// When SceneCenter has no camera controller, the previous mode, position and rotation stay
        /// as they were.
        /// </summary>
        private void update_host() {
            ICameraControl ctr = SceneCenter.camCtrl;
            if (ctr != null) {
                vmode           = ctr.viewMode;
                _cameraPos      = ctr.position;
                _cameraRot      = ctr.rotation;
            }
        }

        private void process_touch_at(int pointerId) {
            Touch    origin = Input.GetTouch(pointerId);
            
            // 忽略类型是Indirect 的外设
            if (origin.type == TouchType.Indirect) return;

            // 若只支持多点触控，找不到就会是: -1
            if (origin.fingerId < 0 || origin.fingerId >= MAX_TOUCH) return;

            var      before = _fingers[origin.fingerId];
            TouchInfo newtch = new TouchInfo {
                phase    = origin.phase,
                screen   = origin.position,
                touchId  = pointerId,
                fingerId = origin.fingerId
            };

            // Moved, and any phase other than Began that repeats the stored one, such as Stationary,
            // goes to the else branch, where only Moved has an effect.
            if ((before.phase != origin.phase || origin.phase == TouchPhase.Began) && origin.phase != TouchPhase.Moved) {
                switch (origin.phase) {
                    // Began is taken even when the stored phase is also Began, so a new press on a
                    // finger id always emits Push and resets the stored position.
                    case TouchPhase.Began:
                        newtch.type = TouchEventType.Push;
                        _events.Invoke(newtch);
                        _fingers[origin.fingerId] = newtch;
                        break;
                    
                    // Release is always raised. Click follows only when the lift point is within
                    // 0.1 screen units of the stored position, which is the Began point or the
                    // latest Moved point, not necessarily the press point. Example: a Moved
                    // recorded at (300,400) and an Ended at (300,400) give magnitude 0, so a drag
                    // that stops before lifting also yields Click.
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        newtch.type = TouchEventType.Release;
                        _events.Invoke(newtch);

                        // 位移在阈值内，判定为click, 手指抬起时位置， 减 上一次记录的位置
                        if ((newtch.screen - before.screen).magnitude < 0.1f) {
                            newtch.type = TouchEventType.Click;
                            _events.Invoke(newtch);
                            on_click(newtch);
                        }

                        // The finger is stored with type Nothing and its end phase. If the next
                        // frame repeats that phase, it falls to the else branch and is ignored.
                        newtch.type               = TouchEventType.Nothing;
                        _fingers[origin.fingerId] = newtch;
                        break;
                    default: break;
                }
            }
            else {
                switch (origin.phase) {
                    case TouchPhase.Moved: {
                        newtch.type        = TouchEventType.Drag;
                        // The delta is measured from the previous stored point, so successive Drag
                        // events add up to the total motion. Example: stored (10,10) and now
                        // (13,14) give screenDelta (3,4).
                        newtch.screenDelta = newtch.screen - before.screen;
                        _fingers[origin.fingerId] = newtch;
            
                        _events.Invoke(newtch);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only after the Click event has gone to listeners. The UI check stops the scene
        /// pick, not the Click event itself.
        /// </summary>
        private static void on_click(TouchInfo evt) {
            // 点击的位置是UI, 放弃点击物体， 通知界面交互函数
            if (SceneIO.IsOverUI(evt.screen)) {
                return;
            }

            // 点击了物体
            SceneIO.ClickEntity(evt.screen);
        }

        /// <summary>
        /// Forwards to the notifier, which compares each operation slot with what it last sent.
        /// </summary>
        void IAuxIO.Flush() {
            _notify.Flush(_entity);
        }

        /// <summary>
        /// Static and shared by every instance. The position of each operator is what
        /// (int)CameraViewMode selects.
        /// </summary>
        private static readonly ICameraOperator[] h_move_calculators = {
            new CameraOperator_Bird(),
            new CameraOperator_Tps(),
            new CameraOperator_Fps()
        };
    }
}
