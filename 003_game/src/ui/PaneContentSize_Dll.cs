/*
 * Sizes its RectTransform to the content size reported by a GridLayoutCore, with a floor of 10 on
 * each axis. While enabled, it listens to the grid's onLayoutDirty. On each layout pass it asks
 * the grid for its content size, stores that as min and preferred size, and applies it to its own
 * size delta, which it registers as driven. Without a grid, both axes settle at 10.
 */
using System.Collections;
using pure.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.ui
{
    public abstract class PaneContentSize_Dll : UIBehaviour, ILayoutElement, ILayoutSelfController
    {
        private Vector2 _preferSize = Vector2.zero;

        DrivenRectTransformTracker _tracker;

        RectTransform _rect;
        RectTransform rectTransform
        {
            get
            {
                if (!_rect)
                {
                    _rect = GetComponent<RectTransform>();
                }
                return _rect;
            }
        }

        public GridLayoutCore layout;

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
            if (layout)
            {
                // Removing the handler before adding it keeps repeated enables from registering it
                // twice.
                layout.onLayoutDirty -= SetDirty;
                layout.onLayoutDirty += SetDirty;
            }
        }

        public void CalculateLayoutInputHorizontal()
        {
            caculate_layout_size(0);
        }

        public void CalculateLayoutInputVertical()
        {
            caculate_layout_size(1);
        }

        protected virtual void OnTransformChildrenChanged()
        {
            SetDirty();
        }

        void caculate_layout_size(int axis)
        {
            if (!layout)
            {
                _preferSize[axis] = 10;
                return;
            }

            Vector2 contentSize = Vector2.zero;

            // The full content size is computed on every call, but only the component for the
            // current axis is kept.
            layout.CalcContentSize(Rect.zero, false, ref contentSize);

            // Example: a content size of (250, 4) gives a preferred size of (250, 10).
            _preferSize[axis] = Mathf.Max(contentSize[axis], 10);
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            _tracker.Add(this, rectTransform, axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY);
            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis,_preferSize[axis]);
        }

        public void SetLayoutHorizontal()
        {
            // The tracker is cleared once per pass, in the horizontal call, which runs first.
            _tracker.Clear();

            // Recomputed during the layout pass so any grid change since the input pass is used.
            caculate_layout_size(0);

            HandleSelfFittingAlongAxis(0);
        }

        public void SetLayoutVertical()
        {
            caculate_layout_size(1);

            HandleSelfFittingAlongAxis(1);
        }

        protected override void OnDisable()
        {
            if (layout)
            {
                // Unsubscribing stops grid changes from marking a disabled component dirty.
                layout.onLayoutDirty -= SetDirty;
            }

            _tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected void SetDirty()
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
                StartCoroutine(DelayedSetDirty(rectTransform));
            }
        }

        static IEnumerator DelayedSetDirty(RectTransform rect)
        {
            yield return null;
            LayoutRebuilder.MarkLayoutForRebuild(rect);
        }


        public float minWidth
        {
            get { return _preferSize.x; }
        }

        public float preferredWidth
        {
            get { return _preferSize.x; }
        }

        public float flexibleWidth
        {
            get { return -1; }
        }

        public float minHeight
        {
            get { return _preferSize.y; }
        }

        public float preferredHeight
        {
            get { return _preferSize.y; }
        }

        public float flexibleHeight
        {
            get { return -1; }
        }

        public int layoutPriority
        {
            get { return 0; }
        }
    }
}
