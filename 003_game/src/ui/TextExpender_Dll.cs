/*
 * Sizes its own rect around a target graphic and lays the target out inside it with margins. On an
 * axis set to PreferSize, its size becomes the target's preferred size clamped to the min and max
 * sizes, plus both margins. On NoContrain it keeps its current size. In both cases the target is
 * then placed at the left or top margin with the remaining size, and the cached size is reported
 * as this element's min and preferred size.
 */
namespace game.ui
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    /// <summary> 自动根据Text的大小调整自己的大小 </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class TextExpender_Dll : UIBehaviour, ILayoutGroup, ILayoutElement
    {
        public enum Constrain
        {
            NoContrain,
            PreferSize
        }

        public Constrain horizontal;
        public Constrain vertical;

        /// <summary>
        /// 左上右下 4个方向扩张大小
        /// </summary>
        public Vector4 margin = Vector4.zero;

        public Graphic target;

        [SerializeField] private Vector2 _minSize = Vector2.zero;

        /// <summary>
        /// A negative component means no upper limit on that axis.
        /// </summary>
        [SerializeField] private Vector2 _maxSize = new Vector2(-1, -1);

        private RectTransform _rect;

        private RectTransform _targetRect;

        private RectTransform targetRect
        {
            get
            {
                if (!_targetRect) _targetRect = target.GetComponent<RectTransform>();

                return _targetRect;
            }
        }

        private RectTransform rect
        {
            get
            {
                if (!_rect)
                {
                    _rect = GetComponent<RectTransform>();
                    // Seeding the cache from the current size keeps the other axis unchanged when
                    // the whole size vector is written back.
                    _preferSize = _rect.sizeDelta;
                }

                return _rect;
            }
        }

        private Vector2 _preferSize;

        private DrivenRectTransformTracker _tracker;

        protected override void OnEnable()
        {
            base.OnEnable();
            set_dirty();
        }

        /// <summary>
        /// 当子节点发生改变布局的时候回调。将重新布局自身
        /// </summary>
        protected void OnTransformChildrenChanged()
        {
            if (!isActiveAndEnabled) return;
            set_dirty();
        }

        private void set_dirty()
        {
            if (!isActiveAndEnabled) return;

            // During a layout rebuild, the mark is deferred one frame through a coroutine.
            if (!CanvasUpdateRegistry.IsRebuildingLayout())
                LayoutRebuilder.MarkLayoutForRebuild(rect);
            else
                StartCoroutine(pending_dirty(rect));
        }

        private static IEnumerator pending_dirty(RectTransform rect)
        {
            yield return null;
            LayoutRebuilder.MarkLayoutForRebuild(rect);
        }

        private void handle_self_fitting_axis(int axis)
        {
            if (!target) return;

            // Axis 0 uses margin.x as the left inset plus margin.y; axis 1 uses margin.z as the
            // top inset plus margin.w.
            var mixed = axis << 1;

            var marginSum = margin[mixed] + margin[mixed + 1];
            var type = axis == 0 ? horizontal : vertical;
            if (type == Constrain.PreferSize)
            {
                var preferredSize = LayoutUtility.GetPreferredSize(targetRect, axis);

                var min = _minSize[axis];
                var max = _maxSize[axis];
                if (max < 0) max = float.PositiveInfinity;

                // For example, preferred width 200, min 0, max 150 and margins 10 and 10 give an
                // own width of 170 and a target 150 wide at inset 10.
                _preferSize[axis] = Mathf.Min(max, Mathf.Max(min, preferredSize));
                _preferSize[axis] += marginSum;
                _tracker.Add(this, rect, axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY);
            }
            else
            {
                // NoContrain keeps the current size, and the target fills it less the margins. For
                // example, a width of 300 with margins totalling 20 leaves 280.
                _preferSize[axis] = rect.sizeDelta[axis];
            }

            // Both components are written, so the other axis takes its cached value.
            rect.sizeDelta = _preferSize;

            var dis = _preferSize[axis] - marginSum;
            if (axis == 0)
            {
                targetRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, margin.x, dis);
                _tracker.Add(this, targetRect, DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.SizeDeltaX);
            }
            else
            {
                targetRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, margin.z, dis);
                _tracker.Add(this, targetRect, DrivenTransformProperties.AnchoredPositionY | DrivenTransformProperties.SizeDeltaY);
            }
        }

        #region ILayoutSelfController

        void ILayoutController.SetLayoutHorizontal()
        {
            // Clearing only in the horizontal step, which Unity runs first, resets driven
            // properties once per layout pass.
            _tracker.Clear();
            handle_self_fitting_axis(0);
        }

        void ILayoutController.SetLayoutVertical() => handle_self_fitting_axis(1);

        /// <summary>
        /// The same routine runs for both layout input and layout placement, so sizes are
        /// recomputed in each step.
        /// </summary>
        void ILayoutElement.CalculateLayoutInputHorizontal() => handle_self_fitting_axis(0);

        void ILayoutElement.CalculateLayoutInputVertical() => handle_self_fitting_axis(1);

        float ILayoutElement.minWidth => _preferSize.x;

        float ILayoutElement.preferredWidth => _preferSize.x;

        float ILayoutElement.flexibleWidth => -1;

        float ILayoutElement.minHeight => _preferSize.y;

        float ILayoutElement.preferredHeight => _preferSize.y;

        float ILayoutElement.flexibleHeight => -1;

        int ILayoutElement.layoutPriority => 0;

        #endregion
    }
}
