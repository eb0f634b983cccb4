/*
 * Base for UI components that draw 3D content through the nearest Canvas3D_Dll among their
 * parents. Enabling registers the component with that canvas and calls OnEnter; disabling calls
 * OnExit and unregisters. When Render is called, OnRender runs first, then each IGraphic3DModifier
 * on the same GameObject is applied to renderTarget. CalcWorldByAnchor maps a point inside the
 * RectTransform's screen bounds into the canvas camera's frustum coordinates.
 */
using System;
using game.ai.entity;
using JetBrains.Annotations;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;


namespace game.ui
{
    public abstract class Graphic3D : UIBehaviour
    {
        /// <summary>
        /// Flags are combined bitwise; the default on policy sets both.
        /// </summary>
        [Flags]
        public enum PositionPolicy
        {
            CalcPosition = 1,
            CalcRotation = 1 << 1,
        }

        public bool instantLoad;
        public PositionPolicy policy = PositionPolicy.CalcPosition | PositionPolicy.CalcRotation;

        public Vector2 anchor = new Vector2(0.5f, 0.5f);

        public abstract GameObject renderTarget { get; }

        private RectTransform _rect;
        public Canvas3D_Dll canvas { get; private set; }
        /// <summary>
        /// Both fall back to 0 and null while no canvas is attached, for example when the component
        /// is disabled.
        /// </summary>
        public int cullMask => !canvas ? 0 : canvas.cullMask;
        public Transform space => !canvas ? null : canvas.space;

        protected RectTransform rectTransform
        {
            get
            {
                if (!_rect) _rect = GetComponent<RectTransform>();
                return _rect;
            }
        }

        /// <summary>
        /// Sealed so subclasses hook in through OnEnter and OnExit. With no Canvas3D_Dll in the
        /// parents nothing is registered and OnEnter is skipped, but OnDisable still calls OnExit,
        /// so OnExit implementations must cope with running without a matching OnEnter.
        /// </summary>
        protected sealed override void OnEnable()
        {
            canvas = GetComponentInParent<Canvas3D_Dll>();
            if (!canvas) return;
            canvas.Add(this);
            OnEnter();
        }

        protected sealed override void OnDisable()
        {
            base.OnDisable();
            OnExit();
            if (!canvas) return;
            canvas.Remove(this);
            canvas = null;
        }

        protected abstract void OnEnter();
        protected abstract void OnExit();
        protected abstract void OnRender();

        protected void MarkRebuild()
        {
            if (!canvas) return;
            canvas.MarkRebuild();
        }

        protected Vector3 CalcWorldByAnchor(Vector2 c) => CalcWorldByAnchor(rectTransform, c);

        /// <summary>
        /// Requires a canvas. The point at fraction c of the rect is taken relative to
        /// canvas.screen, normalized by screen size, then scaled by twice the frustum size and
        /// shifted by the frustum origin: screen width 1000, rect x 250, width 100, c.x 0.5 gives
        /// 300, and 300/1000*2*5 + (-5) = -2 for a frustum of width 5 at x -5.
        /// </summary>
        protected Vector3 CalcWorldByAnchor(RectTransform target, Vector2 c)
        {
            var screen = canvas.screen;
            var cam = canvas.cam;
            var frustm = canvas.frustm;
            var rect = RectTransformExtensions.GetScreenBounds(target);
            rect.position -= screen.position;
            // A camera at local z -10 puts the point on the plane z = 10.
            var z = -cam.transform.localPosition.z;

            var pos = new Vector2(rect.width * c.x, rect.height * c.y);
            var screenPos = (Vector3) (rect.position + pos);
            screenPos.x = screenPos.x / screen.width * 2f * frustm.width + frustm.x;
            screenPos.y = screenPos.y / screen.height * 2f * frustm.height + frustm.y;
            screenPos.z = z;
            return (screenPos);
        }


        /// <summary>
        /// Does nothing unless the canvas has autoLayer set; otherwise passes canvas.cullMask to
        /// SetLayerRecusive for go's transform.
        /// </summary>
        protected void Setlayer(GameObject go)
        {
            if (!canvas || !canvas.autoLayer) return;
            GameObjectUtils.SetLayerRecusive(go.transform, canvas.cullMask);
        }

        public abstract void OnOrderChange(int v);
        
        /// <summary>
        /// OnRender runs before renderTarget is read, so a subclass can create its target there.
        /// Modifiers are skipped when there is no target, and the pooled list is disposed by the
        /// using declaration when Render returns.
        /// </summary>
        internal void Render()
        {
            OnRender();
            var inst = renderTarget;
            if (!inst) return;
            using var t = new RecycleListVO<IGraphic3DModifier>();
            GetComponents(t.list);
            foreach (var modifier in t.list)
                modifier.Modify(this, inst);
        }
    }
}
