/*
 * Turns a drag on a virtual stick into targeted skill operations for the followed entity. Pointer
 * down registers this component as a ticker on the entity's IO heap and sets the begin and press
 * flags. Drags store a stick offset clamped to pixelPerUnit, and pointer up sets the end flag.
 * Each Tick then sends Fire once, Locate while pressed, and LocateEnd once before unregistering.
 * Each world point is the stick offset, rotated by the main camera's yaw, placed around the
 * entity. A release near the centre aims at the host focus target when one exists.
 */
using game.ai.entity;
using game.ai.machine.vo;
using game.manager;
using game.physic;
using pure.ticker;
using pure.ui;
using pure.utils.input;
using pure.utils.memory;
using pure.utils.mathTools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui
{
    public abstract class SkillTriggerJoystick_Dll : SkillTriggerBase, IValueField<float>, IJoystick, ITicker
    {
        /// <summary>
        /// Stick radius in canvas local units; drags are clamped to it, and it maps to the full
        /// distance set through SetValue.
        /// </summary>
        public float pixelPerUnit = 100f; // 像素距离
        /// <summary>
        /// At release, offsets shorter than this many local units count as a tap.
        /// </summary>
        public float threshold = 5;
        [SerializeField] private GameObject _stick;
        private RectTransform _stickTransform; // 摇杆
        private RectTransform _rectTransform; // 局部坐标
        private float _maxDistance; // 真正候补单位距离
        /// <summary>
        /// World units per local unit; with the defaults of 100 and 0.01, a full deflection reaches
        /// 1 world unit.
        /// </summary>
        private float _perUnit = 0.01f; // 单位像素距离
        private Vector2 _location; // 当前摇杆指向的局部位置
        private bool _press;
        private bool _end;
        private bool _begin;
        private IAuxIO _io;
        private Camera _canvasCamera;
        private bool _cameraInited;

        protected override void Awake()
        {
            base.Awake();
            _rectTransform = GetComponent<RectTransform>();
            _stickTransform = _stick ? _stick.GetComponent<RectTransform>() : null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _cameraInited = false;
            set_active(_stick, false);
            _press = false;
        }

        protected internal override void OnPointerDown(PointerEventData evt)
        {
            // An unavailable skill ignores the press, so no ticker is registered and no flags are
            // set.
            if (!available) return;
            ensure_camera();
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle
                    (_rectTransform, evt.position, _canvasCamera, out var position)) return;
            
            _io = get_io();
            if(_io != null)
            {
                _io.heap.Add(this);
                // uilocating stays true until try_end or OnDisable clears it.
                _io.entity.attackCollection.uilocating = true;
            }
            set_active(_stick, true);
            _press = true;
            _begin = true;
            _end = false;
            // A zero offset makes the first Fire aim at the entity's own position, since
            // transfer_corrds then adds a zero vector.
            _location = Vector2.zero;
        }

        protected internal override void OnPointerUp(PointerEventData eventData)
        {
            set_active(_stick, false);
            if (_stickTransform) _stickTransform.anchoredPosition = Vector2.zero;
            _press = false;
            // Only flags the end; the LocateEnd operation and unregistering happen on the next
            // Tick.
            _end = true;
        }

        /// <summary>
        /// Rotates the 2D offset by the negative camera yaw, with x mapping to world x and y to
        /// world z, then scales its length by _perUnit. Example: yaw 90 and offset (0,100) with
        /// _perUnit 0.01 give angle -pi/2, drt = (1,0,0) and dis 1, so the point is 1 unit along
        /// world x from the entity. It always returns true.
        /// </summary>
        private bool transfer_corrds(IMovable en, Vector2 position, out Vector3 world)
        {
            var pos = position;
            // Uses SceneCenter.mainCamera when set, otherwise Camera.main.
            float angle = -((SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.main).transform.rotation.eulerAngles.y * Mathf.Deg2Rad);
            var dis = pos.magnitude * _perUnit;

            Vector2 direction = pos.normalized;
            Vector3 drt = new Vector3(direction.x * Mathf.Cos(angle) - direction.y * Mathf.Sin(angle), 0,
                direction.x * Mathf.Sin(angle) + direction.y * Mathf.Cos(angle));
            world = en.position + drt.normalized * dis;
            return true;
        }

        private static void set_active(GameObject go, bool val)
        {
            if (!go) return;
            GameObjectUtils.SetActive(go, val);
        }

        protected internal override void OnDrag(PointerEventData eventData)
        {
            ensure_camera();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform,
                eventData.position, _canvasCamera, out var position);

            // Clamping keeps both the visible stick and the aim within pixelPerUnit of the centre.
            position = Vector2.ClampMagnitude(position, pixelPerUnit);
            if (_stickTransform) _stickTransform.anchoredPosition = position;
            _location = position;
        }

        /// <summary>
        /// The canvas camera is looked up lazily, once per enable, since OnEnable clears the flag.
        /// </summary>
        private void ensure_camera()
        {
            if (!_cameraInited)
            {
                _cameraInited = true;
                Canvas canvas = GetComponentInParent<Canvas>();
                _canvasCamera = canvas.worldCamera;
            }
        }

        void IValueField<float>.SetValue(float val)
        {
            _maxDistance = val;
            // val is the farthest world distance; for example, val 5 with pixelPerUnit 100 gives
            // 0.05 per local unit, so a full deflection reaches 5.
            _perUnit = val / pixelPerUnit;
        }

        float IValueField<float>.GetValue()
        {
            return _maxDistance;
        }

        protected override void OnDisable()
        {
            if(_io != null)
            {
                // Disabling mid-drag unregisters and clears uilocating without sending LocateEnd.
                _io.heap.Remove(this);
                _io.entity.attackCollection.uilocating = false;
            }
        }

        void ITicker.Tick(double now)
        {
            // The order matters: if a press and release both land between two ticks, one Tick
            // sends Fire and then LocateEnd, skipping Locate.
            try_begin();
            try_locate();
            try_end();
        }

        private void try_begin()
        {
            if (!_begin) return;
            _begin = false;
            fire_mode(OperationCode.Fire);
        }

        private void try_locate()
        {
            if (!_press) return;
            fire_mode(OperationCode.Locate);
        }

        private void try_end()
        {
            if(!_end) return;
            _end = false;
            fire_mode(OperationCode.LocateEnd);

            if (_io != null)
            {
                _io.heap.Remove(this);
                _io.entity.attackCollection.uilocating = false;
            }
        }

        private void fire_mode(OperationCode code)
        {
            
            if (_io == null) return;
            var en = _io.entity;
            // The host focus target is used only for a near-centre LocateEnd; every other case
            // uses the stick offset.
            var tgt = en.targets.Get(TargetType.HostFocus);

            Vector3 pos;
            // 观察是否有指向对象
            if (code == OperationCode.LocateEnd &&
                _location.magnitude < threshold &&
                (tgt != null))
            {
                pos = tgt.position;
            }
            else if (!transfer_corrds(en, _location, out pos))
            {
                return;
            }

            // Each operation carries the owning control's slot and the computed world point.
            var vo = new OperationVO
                {opcode = code, io = IOAction.Click, world = pos, slot = slot};
            en.operation.Set(code, vo);
        }
    }
}
