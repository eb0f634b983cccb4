/*
 * Sizes a text's rect to its content. The width is the text's preferred width capped at maxWidth
 * plus expend.x, and the height is its preferred height plus expend.y. The same values are driven
 * onto the rect and reported as this element's min and preferred size. layoutPriority 1 makes them
 * take precedence over lower-priority elements on the same object.
 */
namespace game.ui
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public abstract class TextAutoSize_Dll : UIBehaviour, ILayoutSelfController, ILayoutElement
    {
        public RectTransform rectTransform
        {
            get { return _rect ?? (_rect = GetComponent<RectTransform>()); }
        }

        [NonSerialized] private RectTransform _rect;

        private DrivenRectTransformTracker _tracker;

        private TextBase _target;
        public Vector2 expend;

        /// <summary>
        /// Cap on the content width before expend.x is added. For example, preferred 500, maxWidth
        /// 370 and expend.x 20 give a width of 390.
        /// </summary>
        public float maxWidth = 370;

        protected override void OnEnable()
        {
            base.OnEnable();
            // The text is looked up only when not yet cached, and a rebuild is requested only when
            // one is found.
            if (!_target) _target = GetComponent<TextBase>();

            if (_target) mark_dirty();
        }

        private void mark_dirty()
        {
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnDisable()
        {
            _tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        #region ILayoutSelfController

        void ILayoutController.SetLayoutHorizontal()
        {
            // Horizontal runs first in Unity's layout pass, so clearing here resets the driven
            // sizes once per pass.
            _tracker.Clear();
            calc_self_fitting_alone_axis(0);
        }

        void ILayoutController.SetLayoutVertical() => calc_self_fitting_alone_axis(1);

        /// <summary>
        /// Called from both the layout element and the layout controller steps. Each call asks the
        /// text to recalculate, resizes the rect, and caches the result for the layout element
        /// getters.
        /// </summary>
        private void calc_self_fitting_alone_axis(int axis)
        {
            if (!_target) return;
            if (axis == 0)
                _target.CalculateLayoutInputHorizontal();
            else
                _target.CalculateLayoutInputVertical();

            float pref;
            if (axis == 0)
            {
                pref = Mathf.Min(_target.preferredWidth, maxWidth) + expend[axis];
                _tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaX);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pref);
                _preferSize[axis] = pref;
            }
            else
            {
                pref = _target.preferredHeight + expend[axis];
                _tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaY);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, pref);
                _preferSize[axis] = pref;
            }
        }

        void ILayoutElement.CalculateLayoutInputHorizontal() => calc_self_fitting_alone_axis(0);

        void ILayoutElement.CalculateLayoutInputVertical() => calc_self_fitting_alone_axis(1);

        float ILayoutElement.minWidth => _preferSize.x;

        float ILayoutElement.preferredWidth => _preferSize.x;

        float ILayoutElement.flexibleWidth => -1;

        float ILayoutElement.minHeight => _preferSize.y;

        float ILayoutElement.preferredHeight => _preferSize.y;

        float ILayoutElement.flexibleHeight => -1;

        int ILayoutElement.layoutPriority => 1;

        #endregion


        /* *************************
     *    to cache
     * ************************* */
        private Vector2 _preferSize = Vector2.zero;
    }
}
