/*
 * Turns mouse buttons, WASD and the number keys into push, release and click events. It also
 * writes Move, Locate, Fire and LocateEnd operations to the entity's OperationCollection. Tick
 * samples the frame, mouse position, camera ray, UI hover and Escape, then updates three mouse
 * buttons, four move keys and ten number keys through edge latches that stamp press and release
 * frames. update_host then turns that state into operations, and scene_click picks an entity under
 * a left click. World points come from try_getworld, which raycasts once per frame and caches the
 * result. SetEntity must run before Tick.
 */
using game.ai.client;
using game.cam;
using game.lua;
using game.manager;
using game.mono.data;
using game.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.events;
using pure.utils.input;
using UnityEngine;

namespace game.ai.entity
{
	public class AuxIO_Win : IAuxIO, IAuxInternalTick
	{
		public AuxIO_Win(TouchEvent e) { _events = e; }
		private          IModelEntity        _entity;
		private const int NUM_KEYS = 10;
		private const    float    CLICK_INTERVAL = 0.3f; // 判断点击所允许的最长按下时间(秒)
		/// <summary>
		/// Indexed by Unity mouse button 0, 1 and 2. _umouse holds the previous pressed state for
		/// edge detection, while _mouseHold is set only for presses that start off UI.
		/// </summary>
		private readonly long[]   _mouseDown  = new long[3];
		private readonly long[]   _mouseClick = new long[3];
		private readonly long[]   _mouseUp    = new long[3];
		private readonly bool[]   _mouseHold  = new bool[3];
		private readonly bool[]   _umouse     = new bool[3];
		/// <summary>
		/// Indexed like _slots, so index 3 is the Alpha3 key.
		/// </summary>
		private readonly bool[]   _keyHold    = new bool[NUM_KEYS];
		private readonly long[]   _keyDown    = new long[NUM_KEYS];
		private readonly long[]   _keyUp      = new long[NUM_KEYS];
		private readonly Vector3[] _pressPosition = new Vector3[3];
		private readonly double[] _pressTime = new double[3]; // 秒
		
		private long       _currentFrame;
		private bool       _overUI;
		private Vector2    _screen;
		private Vector3    _world;
		/// <summary>
		/// The frame for which _world and _hasWorld are valid; try_getworld recomputes them when it
		/// differs from the current frame.
		/// </summary>
		private long       _worldFrame;
		private bool       _hasWorld;
		/// <summary>
		/// Built in Tick from the mouse position; kept from the previous frame when no camera is
		/// found.
		/// </summary>
		private Ray        _ray;
		/// <summary>
		/// True only in the frame Escape is released; used to abort skill locating.
		/// </summary>
		private bool       _esc_up;

		private readonly TickerHeap         _heap       = new TickerHeap();
		private          ICameraOperator    _caculator  = h_move_calculators[(int)CameraViewMode.BIRD];
		private readonly OperationNotify    _notify       = new OperationNotify();
		private readonly TouchEvent          _events;
		private          CameraViewMode      _mode;
		private          Vector3             _cameraPos;
		private          Quaternion          _cameraRotate;
		
		ICameraOperator IAuxIO.               cameraOperator => _caculator;
		IModelEntity IAuxIO.                  entity         => _entity;
		Vector3 IAuxIO.                       cameraPosition => _cameraPos;
		Quaternion IAuxIO.                    cameraRotate   => _cameraRotate;
		TickerHeap IAuxIO.                    heap           => _heap;

		/// <summary>
		/// Maps number keys to the slot carried by Fire and LocateEnd operations; each key maps to
		/// its own digit.
		/// </summary>
		private readonly KeySLotPair[]  _slots = {
			 new KeySLotPair(KeyCode.Alpha0, 0)
			,new KeySLotPair(KeyCode.Alpha1, 1)
			,new KeySLotPair(KeyCode.Alpha2, 2)
			,new KeySLotPair(KeyCode.Alpha3, 3)
			,new KeySLotPair(KeyCode.Alpha4, 4)
			,new KeySLotPair(KeyCode.Alpha5, 5)
			,new KeySLotPair(KeyCode.Alpha6, 6)
			,new KeySLotPair(KeyCode.Alpha7, 7)
			,new KeySLotPair(KeyCode.Alpha8, 8)
			,new KeySLotPair(KeyCode.Alpha9, 9)
		};

		/// <summary>
		/// Order matches _directions below: W forward, S back, A left, D right.
		/// </summary>
		private readonly KeyCode[] _moveKeys = new[] {
			  KeyCode.W
			, KeyCode.S
			, KeyCode.A
			, KeyCode.D
		};

		private readonly long[]    _movePress   = new long[4];
		private readonly long[]    _moveRelease = new long[4];
		private readonly bool[]    _moveHolds   = new bool[4];
		/// <summary>
		/// Summed for every held move key without normalising. W and D together give (1,0,1); W and
		/// S cancel to zero, so there is no move.
		/// </summary>
		private readonly Vector3[] _directions  = {
			Vector3.forward,
			Vector3.back,
			Vector3.left,
			Vector3.right
		};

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
		public void Enter() {}

		public void Exit() { _heap.Clear(); }

		/// <summary>
		/// Sampling comes first because the update methods read the ray, UI flag and frame, and
		/// update_host needs the latches updated in this same frame. scene_click runs last, after
		/// update_host has already used the same left click for Move.
		/// </summary>
		public void Tick(double now) {
			_heap.Execute(now);
			_currentFrame = _entity.time.frame;
			_screen = Input.mousePosition;
            
			Camera cam = SceneCenter.mainCamera? SceneCenter.mainCamera : Camera.main;
			if (cam) _ray = cam.ScreenPointToRay(_screen);
			_overUI = SceneIO.IsOverUI();
            
			_esc_up = Input.GetKeyUp(KeyCode.Escape);
			for (int i = 0; i < 3; i++) update_mouse(i, now);
			for (int i = 0; i < 4; i++) update_movekey(i);
			for (int i = 0; i < NUM_KEYS; i++) update_firekey(i);
			update_host();

			scene_click();
		}

		/// <summary>
		/// A Move from the mouse or WASD takes precedence over Locate. Locate is written only while
		/// a skill location is pending and attackCollection.uilocating is false.
		/// </summary>
		private void update_host() {
			OperationCollection opt = _entity.operation;
			ICameraControl ctr = SceneCenter.camCtrl;
			if (ctr != null) {
				vmode = ctr.viewMode;
				_cameraPos = ctr.position;
				_cameraRotate = ctr.rotation;
			}
			Action_SkillLocate locateInfo = _entity.attackCollection.GetLocationInfo();
			if (mouse_move(out OperationVO info)) {
				opt.Set(OperationCode.Move, info);
			}
			else if (locateInfo && !_entity.attackCollection.uilocating) {
				// Carries the cursor's world point each frame with io Hold, or Vector3.zero when
				// no point is found.
				opt.Set(OperationCode.Locate, new OperationVO {
                        opcode = OperationCode.Locate,
                        world  = get_world(),
                        io     = IOAction.Hold
                    });
			}
                    
			// Holding the right button fires slot 0. Set keeps one value per code, so a number key
			// fired later in this method replaces it. Example: holding the right button and key 3
			// together leaves a Fire for slot 3.
			if (is_mouse_hold(MouseKey.Right)) fire_slot(0, opt, OperationCode.Fire);
			if (locateInfo) {
				// Escape sets aborting and ends locating with the pending slot, which is used as
				// an index into _slots.
				if (_esc_up) {
					_entity.attackCollection.aborting = true;
					fire_slot(locateInfo.slot, opt, OperationCode.LocateEnd);
				}

				// While locating, a number key pressed in this exact frame ends locating with that
				// key's slot instead of firing it.
				for (int i = 0; i < NUM_KEYS; i++) {
					if (_keyDown[i] == _currentFrame) {
						fire_slot(i, opt, OperationCode.LocateEnd);
					}
				}
			}
			else {
				// Outside locating, every held number key writes Fire each frame. With several
				// keys held, the highest index is the value left.
				for(int i = 0; i < NUM_KEYS; i ++)
					if (_keyHold[i])  fire_slot(i, opt, OperationCode.Fire);
			}
            
		}

		/// <summary>
		/// Index 0 is Unity's left mouse button. A click while the pointer is over UI is not passed
		/// to the scene.
		/// </summary>
		private void scene_click() {
			if (_mouseClick[0] != _currentFrame) return;
			if (_overUI) return;
            
			// 点击了物体, 保证点击不触发操作
			SceneIO.ClickEntity(Input.mousePosition);
		}

		/// <summary>
		/// Builds the operation with io Hold and the cached cursor world point. idx indexes _slots,
		/// so it must be within 0 to NUM_KEYS - 1.
		/// </summary>
		private void fire_slot(int idx, OperationCollection opt, OperationCode code) {
			opt.Set(code, new OperationVO {
                        opcode = code,
                        slot   = _slots[idx].slot,
                        io     = IOAction.Hold,
                        world  = get_world()
            });                       
		}

		/// <summary>
		/// Edge-detects one button from Input.GetMouseButton. press is the first pressed frame and
		/// up is the first released frame after it.
		/// </summary>
		private void update_mouse(int mouse, double now) {
			bool      down = Input.GetMouseButton(mouse);
                    
			bool      press = down && !_umouse[mouse];
			if (press) {
				_umouse[mouse] = true;
			}
			bool      up   = !down && _umouse[mouse];
			if (up) {
				_umouse[mouse] = false;
			}
			TouchInfo evt;
			if (press) {
				// A press over UI raises Push marked Mediator but sets no hold, stamp or press
				// time.
				if (!_overUI) {
					_mouseDown[mouse]      = _currentFrame;
					_mouseHold[mouse]      = true;
					_pressPosition[mouse]  = get_world();
					_pressTime[mouse]      = now;
				}

				evt = new TouchInfo {
					over     = _overUI ? TouchOver.Mediator : TouchOver.Scene,
					fingerId = mouse,
					phase    = TouchPhase.Began,
					screen   = Input.mousePosition,
					touchId  = mouse,
					type     = TouchEventType.Push,
					world    = get_world()
				};
			
				_events.Invoke(evt);
			}

			if (up) {
				evt = new TouchInfo {
					over     = _overUI ? TouchOver.Mediator : TouchOver.Scene,
					fingerId = mouse,
					phase    = TouchPhase.Ended,
					screen   = Input.mousePosition,
					touchId  = mouse,
					type     = TouchEventType.Release,
					world    = get_world()
				};
				_events.Invoke(evt);
				_mouseUp[mouse] = _currentFrame;
				// Unlike the touch class, the up stamp and the click test here are not gated by
				// _mouseHold, so the duration is measured from the last press that started off UI.
				// Example: pressed at now 5.0 and released at 5.2 gives 0.2, under 0.3, so Click
				// follows Release.
				if (now - _pressTime[mouse] < CLICK_INTERVAL) {
					_mouseClick[mouse]      = _currentFrame;
					evt.type                = TouchEventType.Click;
					_events.Invoke(evt);
				}
				_mouseHold[mouse] = false;
			}
		}
		
		private void update_firekey(int index) {
			// A key counts as pressed only while no IME input source is selected, so typing
			// through an input method does not fire slots.
			bool press = Input.GetKey(_slots[index].keycode) && !Input.imeIsSelected;
                    
			if (press && !_keyHold[index]) {
				_keyDown[index]          = _currentFrame;
				_keyHold[index]          = true;
			}
			if (!press && _keyHold[index]) {
				_keyUp[index]          = _currentFrame;
				_keyHold[index]          = false;
			}
		}
        
		/// <summary>
		/// Same edge latch as the number keys, for W, S, A and D; mouse_move reads the hold flags
		/// to build a direction.
		/// </summary>
		private void update_movekey(int index) {
			bool press = Input.GetKey(_moveKeys[index]);
                    
			if (press && !_moveHolds[index]) {
				_movePress[index]          = _currentFrame;
				_moveHolds[index]          = true;
			}
			if (!press && _moveHolds[index]) {
				_moveRelease[index]          = _currentFrame;
				_moveHolds[index]          = false;
			}
		}
        
		/// <summary>
		/// Cached per frame: the first call in a frame raycasts, and later calls in that frame
		/// return the stored point and result. Without a navigation scene, no point is found at
		/// all, not even on the fallback plane.
		/// </summary>
		private bool try_getworld(out Vector3 pos) {
			pos         = Vector3.zero;
			if (_worldFrame == _currentFrame) {
				pos = _world;
				return _hasWorld;
			}
            
			_worldFrame = _currentFrame;
			_hasWorld = false;
			IPhysicScene pscn = _entity.navScene;
			if (pscn != null) {
				if (pscn.Raycast(_ray, out pos, out _)) {
					_world = pos;
					_hasWorld = true;
				}
				else {
					// The fallback is a horizontal plane through the entity's position, so a ray
					// that misses the navigation scene still yields a point at the entity's
					// height. A ray parallel to the plane or pointing away from it gives none.
					Plane in_plane = new Plane(Vector3.up, _entity.position);
					if (in_plane.Raycast(_ray, out float enter)) {
						_world = pos = _ray.GetPoint(enter);
						_hasWorld = true;
					}
				}
			}
			return _hasWorld;
		}
        
		/// <summary>
		/// Returns Vector3.zero when try_getworld finds no point.
		/// </summary>
		private Vector3 get_world() {
			return !try_getworld(out Vector3 w) ? Vector3.zero : w;
		}

		/// <summary>
		/// Mouse input is tried first: any left-button flag this frame, off UI and with a world
		/// point, makes a Move to that point. Otherwise, held WASD keys give a direction that the
		/// current camera operator turns into a target position.
		/// </summary>
		private bool mouse_move(out OperationVO info) {
			info = default(OperationVO);
			if (is_mouse_down(MouseKey.Left))  info.io |= IOAction.Down;
			if (is_mouse_hold(MouseKey.Left))  info.io |= IOAction.Hold;
			if (is_mouse_click(MouseKey.Left)) info.io |= IOAction.Click;
			if (is_mouse_up(MouseKey.Left)) info.io    |= IOAction.Up;
			if (info.io != IOAction.None && !_overUI) {
				if (try_getworld(out Vector3 w)) {
					info.opcode = OperationCode.Move;
					info.world  = w;
					return true;
				}
			}
			Vector3 dir;
			dir = Vector3.zero;
			for (int i = 0; i < 4; i++)
				if (_moveHolds[i]) dir += _directions[i];

			if (dir != Vector3.zero) {
				info.opcode         = OperationCode.Move;
				CameraCalcArgs arg  = new CameraCalcArgs {
					camPos     = _cameraPos,
					camRotate  = _cameraRotate,
					offset     = dir
				};
				// CalcPosition receives this frame's camera position and rotation, which
				// update_host copied just before calling mouse_move.
				info.world          = _caculator.CalcPosition(_entity, arg);
				// OperationCollection.Set overwrites frame with its own time.frame when this value
				// is stored.
				info.frame          = _currentFrame;
				info.io             = IOAction.Hold;
				return true;
			}
            
			return false;
		}
    
		/// <summary>
		/// True from a press that started off UI until that button's release.
		/// </summary>
		private bool is_mouse_hold(MouseKey mouse) {
			return _mouseHold[(int)mouse];
		}

		/// <summary>
		/// The stamp checks are true only in the frame in which update_mouse wrote the stamp.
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
