/*
 * Drives a map panel: it binds to the scene's camera control, draws the map sprite, converts
 * between world and map coordinates, and ticks every IMapControl child found at Awake. Update runs
 * every frame or once per tickInterval seconds of unscaled time. Each run rebinds if the camera
 * control instance changed, pushes the camera yaw to the children, ticks them, and centers the
 * scroll view on the follow target once per binding, enable or resize. Conversions go through a
 * child IMapCoordinatorRetriever when one exists, otherwise through the camera control multiplied
 * by scale.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using pure.refactor;
using pure.ui;
using pure.ticker;
using game.manager;
using game.cam;

namespace game.ui
{
    public abstract class MapControl_Dll : UIBehaviour
    {
        public enum TickMode
        {
            ByFrame, BySecond,
        }
        public TickMode tick = TickMode.BySecond;
        public float tickInterval = 1f;

        public ImageShape shape;
        public MapSize sizeType = MapSize.Small;
        public ScrollRect_Dll scroll;
        IMapControl[] _children;
        /// <summary>
        /// Cleared on enable, resize and rebinding so auto_centeralize recenters once afterwards.
        /// </summary>
        [NonSerialized] bool _centralized;
        ICameraControl _ctrl;
        [SerializeField, TypeLimite(typeof(UIBehaviour), typeof(IImage))]
        Component _image;
        IMapCoordinatorRetriever _coordinator;
        /// <summary>
        /// Next unscaled time at which BySecond mode may tick.
        /// </summary>
        float _tickTime;

        public float scale { get; private set; }
        float _camRot;

        public Sprite GetSprite()
        {
            return _ctrl?.GetMap();
        }

        public float GetImageScale()
        {
            if (_ctrl == null) return 1f;
            return _ctrl.GetImageScale(sizeType);
        }

        protected override void Awake()
        {
            base.Awake();
            if (_children == null)
                _children = GetComponentsInChildren<IMapControl>();
            if (!_image)
                _image = GetComponentInChildren<IImage>() as Component;
            _coordinator = GetComponentInChildren<IMapCoordinatorRetriever>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (SceneCenter.camCtrl != null && SceneCenter.followTarget != null)
                set_control(SceneCenter.camCtrl);
            _centralized = false;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            _centralized = false;
        }

        bool next_move()
        {
            if (tick == TickMode.ByFrame) return true;
            var now = Time.unscaledTime;
            if (now < _tickTime) return false;
            // With tickInterval 1, a tick at 3.2 schedules the next one at 4.2, and frames before
            // that are skipped.
            _tickTime = now + tickInterval;
            return true;
        }

        protected void Update()
        {
            if (!isActiveAndEnabled) return;
            if (SceneCenter.camCtrl == null || SceneCenter.followTarget == null) return;
            if (!next_move()) return;
            set_control(SceneCenter.camCtrl);
            update_rotate();
            var now = SystemTime.GetTime();
            for (int i = 0; i < _children.Length; i++)
                _children[i].Tick(now);
            auto_centeralize();
        }

        void update_rotate()
        {
            var cam = SceneCenter.mainCamera;
            // The negated camera yaw is what children receive; changes under 0.001 degrees are
            // ignored so children are not updated every tick.
            var cam_rot = cam ? -cam.transform.rotation.eulerAngles.y : 0f;
            if (Mathf.Abs(cam_rot - _camRot) < 0.001f)
                return;
            _camRot = cam_rot;
            foreach (var it in _children)
                it.cameraRotate = cam_rot;
        }

        void set_control(ICameraControl c)
        {
            // Only a different instance triggers a rebind, which redraws the map and notifies the
            // children.
            if (ReferenceEquals(_ctrl, c)) return;
            _ctrl = c;
            scale = _ctrl.GetCoordiatorScale(sizeType); // 同时计算缩放值 计算缩放前不能设置地图
            draw_map();
            for (int i = 0; i < _children.Length; i++)
                _children[i].OnSceneChange();
            _centralized = false;
            // Zeroing _camRot makes update_rotate push the rotation again, and zeroing _tickTime
            // lets next_move pass at once.
            _camRot = 0f;
            _tickTime = 0f;
        }

        void auto_centeralize()
        {
            if (!scroll || _ctrl == null) return;
            var target = SceneCenter.followTarget;
            if (target == null) return;
            if (_centralized) return; // 居中一次
            _centralized = true;

            Vector2 pos;
            if (!TryWorld2Map(target.position, out pos))
                return;

            var rect = GetComponent<RectTransform>().rect;
            var view = scroll.viewport.rect;
            // Turns the target point into the viewport's bottom-left corner so the target ends up
            // centered.
            pos -= view.size * 0.5f;

            var overcome = rect.size - view.size;
            var current = scroll.normalizedPosition;
            // Normalized scroll is the position divided by the scrollable span. With content 1000
            // wide and viewport 400, pos.x 500 becomes 300/600 = 0.5. A zero span keeps the
            // current value to avoid dividing by zero.
            overcome.x = overcome.x != 0f ? pos.x / overcome.x : current.x;
            overcome.y = overcome.y != 0f ? pos.y / overcome.y : current.y;
            scroll.normalizedPosition = overcome;
        }

        void draw_map()
        {
            if (!_image) return;
            if (_ctrl == null) return;
            var sprite = _ctrl.GetMap();
            ((IImage)_image).sprite = sprite;
        }

        internal void SetOffset(Vector2 off)
        {
            // Calls made before Awake has collected the children are ignored.
            if (_children == null) return;
            foreach (var it in _children)
                it.offset = off;
        }

        public bool TryWorld2Map(Vector3 world, out Vector2 screen)
        {
            if (_ctrl == null)
            {
                screen = Vector2.zero;
                return false;
            }
            if (_coordinator != null)
                return _coordinator.TryWorldToScreen(_ctrl, world, out screen);
            screen = _ctrl.World2Map(world);
            // Multiplying by scale here and dividing in TryMap2World keeps the two conversions
            // inverse to each other.
            screen = screen * scale;
            return true;
        }

        public bool TryMap2World(Vector2 screen, out Vector3 world)
        {
            if (_ctrl == null)
            {
                world = Vector3.zero;
                return false;
            }
            if (_coordinator != null)
                return _coordinator.TryScreenToWorld(_ctrl, screen, out world);
            screen = screen / scale;
            world = _ctrl.Map2World(screen);
            return true;
        }
    }
}
