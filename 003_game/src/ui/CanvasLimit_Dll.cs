/*
 * Sizes its RectTransform on each axis set to PreferredSize so the rect stays within a fraction of
 * the root canvas. In the layout input pass it takes the rect's screen bounds and, if another
 * layout element sits on the same GameObject, swaps in that element's preferred length. It then
 * trims whatever crosses the canvas limit or falls below zero. The result is kept in _prefersize,
 * reported as both min and preferred size, and applied in the SetLayout pass with the size delta
 * registered as driven. An axis not set to PreferredSize reports -1 and is left alone.
 */
using System.Collections;
using System.Collections.Generic;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.ui
{
    public abstract class CanvasLimit_Dll : UIBehaviour, ILayoutElement, ILayoutSelfController
    {
        [SerializeField] ContentSizeFitter.FitMode _horizontal;
        
        public ContentSizeFitter.FitMode horizontal
        {
            get { return _horizontal; }
            set
            {
                if (_horizontal != value)
                {
                    _horizontal = value;
                    set_dirty();
                }
            }
        }

        [SerializeField]
        ContentSizeFitter.FitMode _vertical;
        
        public ContentSizeFitter.FitMode vertical
        {
            get { return _vertical; }
            set
            {
                if (_vertical != value)
                {
                    _vertical = value;
                    set_dirty();
                }
            }
        }

        /// <summary>
        /// Per-axis fraction of the root canvas extent that the rect's far edge may reach; the
        /// default of one allows the whole canvas.
        /// </summary>
        [SerializeField] Vector2 _canvasPercent = Vector2.one;

        RectTransform _rect;
        private RectTransform rectTransform
        {
            get { return _rect ?? (_rect = GetComponent<RectTransform>()); }
        }

        private DrivenRectTransformTracker _tracker;

        Canvas _canvas;
        void cache_canvas()
        {
            var c = gameObject.GetComponentInParent<Canvas>();

            // A nested canvas is replaced by its root canvas, so the limit is always taken from
            // the top-level canvas.
            _canvas = c.isRootCanvas ? c : c.rootCanvas;
        }

        public Canvas canvas
        {
            get
            {
                // Uses Unity's object truth test, so a destroyed cached canvas also triggers a
                // fresh lookup.
                if (!_canvas)
                {
                    cache_canvas();
                }
                return _canvas;
            }
        }


        Vector2 _prefersize = Vector2.zero;

        protected void set_dirty()
        {
            if (!IsActive())
            {
                return;
            }

            if (!CanvasUpdateRegistry.IsRebuildingLayout())
            {
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
            else
            {
                StartCoroutine(delayed_set_dirty(rectTransform));
            }
        }

        static IEnumerator delayed_set_dirty(RectTransform rect)
        {
            yield return null;
            LayoutRebuilder.MarkLayoutForRebuild(rect);
        }

        /// <summary>
        /// Returns the first ILayoutElement on this GameObject that is not this component, or null
        /// if there is none. The pooled list is handed back when the using block ends.
        /// </summary>
        ILayoutElement get_layout()
        {
            using (var r = new RecycleListVO<ILayoutElement>())
            {
                var layouts = r.list;

                GetComponents(layouts);

                ILayoutElement la = this;

                for (int i = 0; i < layouts.Count; i++)
                {
                    if (la != layouts[i])
                        return layouts[i];
                }

                return null;
            }

        }

        void calculate_layout_input(int axis)
        {
            var useOption = axis == 0 ? _horizontal : _vertical;
            // The axis is reset to -1 first, so an early return leaves it reporting "not set".
            _prefersize[axis] = -1f;
            if (useOption != ContentSizeFitter.FitMode.PreferredSize) return;

            if (!canvas) return;

            var pRect = canvas.GetComponent<RectTransform>();

            var pscreen = pRect.rect;

            // A RectTransform's rect starts at minus size times pivot, so adding size times pivot
            // moves its start to zero; pscreen then spans from 0 to the canvas size.
            pscreen.position += Vector2.Scale(pscreen.size, pRect.pivot);
            
            var rect = rectTransform.GetScreenBounds();

            var layout = get_layout();

            if (layout != null)
            {
                if (axis == 1)
                {
                    // The vertical case keeps the top edge and extends downward by the preferred
                    // height. The horizontal case keeps the left edge and sets the width.
                    rect.yMin = rect.yMax - layout.preferredHeight;
                }
                else
                {
                    rect.width = layout.preferredWidth;
                }
            }
            
            var size = rect.size[axis];

            var rectMax = rect.max[axis];
            var maxContent = pscreen.max[axis] * _canvasPercent[axis];
            // Example: a canvas width of 1000 with percent 0.8 gives a limit of 800. Bounds from
            // 700 to 950 give a size of 250 and an overflow of 150, so the result is 100. A min
            // below zero, such as -30, cuts a further 30.
            if (rectMax >= maxContent)
            {
                size -= rectMax - maxContent;
            }

            float minBoard = rect.min[axis];

            if (minBoard < 0)
            {
                size += minBoard;
            }

            _prefersize[axis] = size;
        }

        public void CalculateLayoutInputHorizontal()
        {
            calculate_layout_input(0);
        }

        public void CalculateLayoutInputVertical()
        {
            calculate_layout_input(1);
        }

        void set_layout(int axis)
        {
            var fitMode = axis == 0 ? _horizontal : _vertical;
            if (fitMode != ContentSizeFitter.FitMode.PreferredSize) return;

            // Recomputed here so the applied size follows the current bounds rather than the value
            // from the input pass.
            calculate_layout_input(axis);

            float size = _prefersize[axis];

            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);

            var axisDriven = axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY;
            _tracker.Add(this, rectTransform, axisDriven);
        }

        public void SetLayoutHorizontal()
        {
           // The tracker is cleared only in the horizontal pass, which Unity runs before the
           // vertical one, so the drives for both axes survive the whole pass.
           _tracker.Clear();
            set_layout(0);
        }

        public void SetLayoutVertical()
        {
            set_layout(1);
        }


        float get_prefer(int axis)
        {
            var useOption = axis == 0 ? _horizontal : _vertical;
            // Returning -1 makes LayoutUtility ignore this element on that axis, so other elements
            // decide the size.
            if (useOption != ContentSizeFitter.FitMode.PreferredSize) return -1f;

            return _prefersize[axis];
        }

        public float minWidth
        {
            get { return get_prefer(0); }
        }

        public float preferredWidth
        {
            get { return get_prefer(0); }
        }

        public float flexibleWidth
        {
            get { return -1; }
        }

        public float minHeight
        {
            get { return get_prefer(1); }
        }
        

        public float preferredHeight
        {
            get { return get_prefer(1); }
        }

        public float flexibleHeight
        {
            get { return -1; }
        }

        public int layoutPriority
        {
            // Priority 1 lets these values win over priority-0 elements on the same object, such
            // as Image or Text.
            get { return 1; }
        }
    }
}
