/*
 * Shows a 3D portrait inside a UI element and lets the user spin it by dragging or click it.
 * Property setters mark parts invalid, and the UICore Draw pass redraws them: render refreshes
 * raycast targeting and data rebuilds the prefab. The 3D space is disposed on disable and on
 * destroy. Pointer down records the start position and the model's yaw, and each drag turns the
 * model by the horizontal movement times dragSpeed.
 */
using game.manager;
using pure.lua;
using pure.ui;
using pure.utils.events;
using pure.utils.memory;
using pure.utils.task;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;
using Object = UnityEngine.Object;

namespace game.ui
{
    public abstract partial class UIPortrait_Dll : UICore, IPointerDownHandler, IDragHandler, IPointerClickHandler
    {
        /// <summary>
        /// Raised on a left click while clickable is set.
        /// </summary>
        private readonly SimpleEvent _clickEvent = new SimpleEvent();
        public LifeMode lifeMode;
        [SerializeField] private GameObject _prefab3D;
        private PortraitSpace3D _space;
        public UISpaceManager_Dll spaceManager;
        public CameraClearFlags clearFlag = CameraClearFlags.Depth;
        [Range(0.1f, 2f)] public float dragSpeed = 1f;
        public Source portraitSource = Source.Portrait;
        public Mode renderMode = Mode.Scale;

        [SerializeField] private bool _dragable;

        [SerializeField] private bool _clickable;
        private Vector2 _startDrag;
        private float _orientation;

        public GameObject prefab3D
        {
            get { return _prefab3D; }
            set
            {
                if (_prefab3D != value)
                {
                    _prefab3D = value;
                    // A new prefab needs a data redraw, which rebuilds the 3D content in
                    // DrawPrefab.
                    Invalidate(InvalidateType.Data);
                }
            }
        }

        public SimpleEvent clickEvent => _clickEvent;

        public bool dragable
        {
            get { return _dragable; }
            set
            {
                if (_dragable != value)
                {
                    _dragable = value;
                    // Drag and click only affect raycasting, so a render redraw is enough.
                    Invalidate(InvalidateType.Render);
                }
            }
        }

        public bool clickable
        {
            get { return _clickable; }
            set
            {
                if (_clickable != value)
                {
                    _clickable = value;
                    Invalidate(InvalidateType.Render);
                }
            }
        }

        protected override void Draw()
        {
            // Style is handled first; clearing the Data and Render flags afterwards means this
            // pass does not also run DrawData or DrawPrefab.
            if (IsInvalidate(InvalidateType.Style))
            {
                DrawStyle();
                Invalidate(InvalidateType.Data, false);
                Invalidate(InvalidateType.Render, false);
            }

            if (IsInvalidate(InvalidateType.Render))
            {
                DrawData();
            }

            if (IsInvalidate(InvalidateType.Data))
            {
                DrawPrefab();
            }
        }

        private void DrawData()
        {
            var g = GetComponent<Graphic>();
            // The graphic receives pointer events only when clicks or drags are enabled; with both
            // off, none of the handlers below fire.
            if (g != null) g.raycastTarget = _clickable || _dragable;
        }

        protected override void ClearChildren()
        {
        }

        private void DestroySpace()
        {
            if (_space != null)
            {
                _space.Dispose();
                // Nulled so a later call, such as OnDestroy after OnDisable, does nothing.
                _space = null;
            }
        }

        protected override void OnDisable()
        {
            DestroySpace();
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            DestroySpace();
            base.OnDestroy();
        }

        public enum Source
        {
            Self,
            Portrait
        }

        public enum Mode
        {
            Cut,
            Scale,
            CutAndScale
        }

        public void OnPointerDown(PointerEventData evt)
        {
            _startDrag = evt.position;
            // Records the model's current yaw so each drag is applied relative to the start of the
            // press instead of accumulating per event.
            _orientation = _space.world.eulerAngles.y;
        }

        public void OnDrag(PointerEventData evt)
        {
            if (!_dragable) return;
            // Example: start x 500, current x 400, speed 1, start yaw 30 gives (100 + 30) % 360 =
            // 130. Dragging left raises the yaw, and the remainder keeps the sign of the sum, so a
            // negative angle stays negative.
            var f = ((_startDrag.x - evt.position.x) * dragSpeed + _orientation) % 360;
            _space.world.localEulerAngles = new Vector3(0, f, 0);
        }

        public void OnPointerClick(PointerEventData evt)
        {
            if (_clickable && PointerEventData.InputButton.Left == evt.button) clickEvent.Invoke();
        }
    }
}
