/*
 * Stacks its active children along each axis and sizes itself to fit them, with margins and
 * spacing. On each axis, a fit mode other than Unconstrained places every counted child end to end
 * from the start margin and sets its own size to the total. An Unconstrained fit with a UseChild
 * mode set instead sizes itself to the largest child plus margins, without moving any child. When
 * both are Unconstrained, the size is left as it is. calculate_layout_input stores the figure in
 * _preferSize, which is exposed as min and preferred size so an enclosing layout can read it.
 * SetLayoutHorizontal and SetLayoutVertical apply the layout and register driven properties on
 * this rect and its children, using one tracker that is cleared at the start of each pass.
 */
using System;
using System.Collections;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.ui
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public abstract class LayoutContentSize_Dll : UIBehaviour, ILayoutSelfController, ILayoutElement, ILayoutGroup
    {
        /// <summary>
        /// Gap added between consecutive children along x and along y.
        /// </summary>
        [SerializeField] private Vector2 _space = Vector2.zero;

        /// <summary>
        /// x and y are the left and right margins; z and w are the top and bottom margins, as read
        /// by align_children and calculate_layout_input.
        /// </summary>
        [SerializeField] private Vector4 _margin = Vector4.zero;

        [SerializeField] private ContentSizeFitter.FitMode _horizontalFit;

        [SerializeField] private ContentSizeFitter.FitMode _verticalFit;

        /// <summary>
        /// Used only when the matching fit mode is Unconstrained. Any other value sizes this rect
        /// to its largest counted child plus margins.
        /// </summary>
        [SerializeField] private ContentSizeFitter.FitMode _verticalUseChild;

        [SerializeField] private ContentSizeFitter.FitMode _horizontalUseChild;

        /// <summary>
        /// When true, children marked ignoreLayout are still positioned, although they add nothing
        /// to the returned size.
        /// </summary>
        [SerializeField] private bool _forceAlign = false;

        [NonSerialized] private RectTransform _rect;

        private DrivenRectTransformTracker _tracker;

        /// <summary>
        /// Reverses the order in which children are stacked along the axis.
        /// </summary>
        public bool reverse = false;

        public ContentSizeFitter.FitMode horizontalFit
        {
            get { return _horizontalFit; }
            set
            {
                if (_horizontalFit == value)
                    return;
                _horizontalFit = value;
                set_dirty();
            }
        }

        public ContentSizeFitter.FitMode verticalFit
        {
            get { return _verticalFit; }
            set
            {
                if (_verticalFit == value)
                    return;
                _verticalFit = value;
                set_dirty();
            }
        }


        public ContentSizeFitter.FitMode verticalUseChild
        {
            get { return _verticalUseChild; }
            set
            {
                if (_verticalUseChild == value)
                    return;
                _verticalUseChild = value;
                set_dirty();
            }
        }

        public ContentSizeFitter.FitMode horizontalUseChild
        {
            get { return _horizontalUseChild; }
            set
            {
                if (_horizontalUseChild == value)
                    return;
                _horizontalUseChild = value;
                set_dirty();
            }
        }

        public bool forceAlign
        {
            get { return _forceAlign; }
            set
            {
                if (_forceAlign == value)
                    return;
                _forceAlign = value;
                set_dirty();
            }
        }

        private RectTransform rectTransform
        {
            get { return _rect ?? (_rect = GetComponent<RectTransform>()); }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            set_dirty();
        }

        protected override void OnDisable()
        {
            _tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Reacts only when the parent has no ILayoutGroup; otherwise the rebuild is left to
            // the parent's layout.
            if (!isRootLayoutGroup)
                return;

            set_dirty();
        }

        /// <summary>
        /// Adding, removing or reordering children changes the stack, so the layout is rebuilt.
        /// </summary>
        protected virtual void OnTransformChildrenChanged()
        {
            set_dirty();
        }

        void handle_self_fitting_along_axis(int axis)
        {
            var fitMode = axis == 0 ? _horizontalFit : _verticalFit;

            var axisDriven = axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY;

            // The Unconstrained path never moves children. clear_child_locker keeps the counted
            // children on the tracker with no driven properties, so after the Clear in
            // SetLayoutHorizontal none of their fields stay locked.
            if (fitMode == ContentSizeFitter.FitMode.Unconstrained)
            {
                clear_child_locker();


                fitMode = axis == 0 ? _horizontalUseChild : _verticalUseChild;

                if (fitMode != ContentSizeFitter.FitMode.Unconstrained)
                {
                    // _preferSize was filled by calculate_layout_input during the input pass; on
                    // this path it is the largest child size plus margins.
                    rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, _preferSize[axis]);
                    _tracker.Add(this, rectTransform,axisDriven);
                }
            }
            else
            {
                _tracker.Add(this, rectTransform, axisDriven);
                // The tracker entry is added before resizing. align_children positions the
                // children and returns the total length, which becomes this rect's size.
                rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, align_children(axis, fitMode));
            }
        }

        void clear_child_locker()
        {
            var count = rectTransform.childCount;

            for (int i = 0; i < count; i++)
            {
                var child = rectTransform.GetChild(i) as RectTransform;

                if (child && child != null && child.gameObject.activeInHierarchy)
                {
                    var igr = child.GetComponent<ILayoutIgnorer>();

                    if (igr == null || !igr.ignoreLayout || _forceAlign) //强制对齐 
                    {
                        _tracker.Add(this, child, DrivenTransformProperties.None);
                    }
                }
            }
        }

        /// <summary>
        /// Places children one after another from the start edge and returns the length this rect
        /// needs. Example: margins of 10 and 10, space 5, and children of 100 and 50. The first
        /// child sits at inset 10 with size 100; the next start is 115; the second sits at 115 with
        /// size 50. The total is 155, and the method returns 175.
        /// </summary>
        private float align_children(int axis, ContentSizeFitter.FitMode fitMode)
        {
            float start = (axis == 0 ? _margin.x : _margin.z);
            float total = 0;
            // Vertical stacking starts at the top edge, so children run downward.
            var edge = axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top;

            var child_driven = axis == 0 ? DrivenTransformProperties.AnchoredPositionX : DrivenTransformProperties.AnchoredPositionY;

            using (var rectsObj = new RecycleListVO<RectTransform>())
            {
                var rects = rectsObj.list;

                for (int i = 0; i < rectTransform.childCount; i++)
                {
                    var rect = rectTransform.GetChild(i) as RectTransform;

                    if (rect && rect != null && rect.gameObject.activeInHierarchy)
                        rects.Add(rect);
                }

                // The list is reversed after filtering, so only active children change order.
                if (reverse) rects.Reverse();

                var count = rects.Count;

                for (int i = 0; i < count; i++)
                {
                    var rect = rects[i];

                    var igr = rect.GetComponent<ILayoutIgnorer>();

                    if (igr == null || !igr.ignoreLayout || _forceAlign) //强制对齐
                    {
                        float size;

                        if (get_layoutelement(rect, axis) != null)
                        {
                            size = fitMode == ContentSizeFitter.FitMode.PreferredSize
                                ? LayoutUtility.GetPreferredSize(rect, axis)
                                : LayoutUtility.GetMinSize(rect, axis);
                            // child_driven is OR'd into, so once a child with a layout element has
                            // been met, the size flag stays on for every later child that is
                            // registered.
                            child_driven |= axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY;
                            _tracker.Add(this, rect, child_driven);
                        }
                        else
                        {
                            // A child without a layout element keeps its current size; only its
                            // position is set.
                            size = rect.rect.size[axis];
                        }

                        rect.SetInsetAndSizeFromParentEdge(edge, start, size);

                        // Space is appended after every child except the last in the list. count
                        // includes every active child, even ignored ones that are skipped when
                        // _forceAlign is false.
                        if (i != count - 1)
                        {
                            size += _space[axis];
                        }

                        start += size;

                        // A forced ignoreLayout child still moves start forward, so later children
                        // sit after it, but its size is kept out of total.
                        if (igr == null || !igr.ignoreLayout)
                        {
                            total += size;
                        }
                    }
                }

                return total + (axis == 0 ? _margin.y + _margin.x : _margin.z + _margin.w);
            }
        }


        void ILayoutController.SetLayoutHorizontal()
        {
            // The tracker is cleared only in the horizontal pass, which Unity runs before the
            // vertical one.
            _tracker.Clear();
            handle_self_fitting_along_axis(0);
        }

        void ILayoutController.SetLayoutVertical()
        {
            handle_self_fitting_along_axis(1);
        }

        /// <summary>
        /// Skipped while inactive. During a layout rebuild, the mark is deferred one frame through
        /// a coroutine.
        /// </summary>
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

        private Vector2 _preferSize = Vector2.zero;

        /// <summary>
        /// Works out the size this axis will need without moving anything, for the ILayoutElement
        /// input pass. Unlike align_children, this method always skips ignoreLayout children, even
        /// when _forceAlign is set.
        /// </summary>
        private void calculate_layout_input(int axis)
        {
            var fitMode = axis == 0 ? horizontalFit : verticalFit;

            float contentSize = 0;

            if (fitMode == ContentSizeFitter.FitMode.Unconstrained)
            {
                fitMode = axis == 0 ? _horizontalUseChild : _verticalUseChild;

                if (fitMode != ContentSizeFitter.FitMode.Unconstrained)
                {
                    for (int i = 0; i < rectTransform.childCount; i++)
                    {
                        var rect = rectTransform.GetChild(i) as RectTransform;

                        if (rect == null || rect.gameObject.activeInHierarchy == false) continue;

                        var igr = rect.GetComponent<ILayoutIgnorer>();

                        if (igr != null && igr.ignoreLayout) continue;

                        var size = get_layoutelement(rect, axis) != null
                            ? LayoutUtility.GetPreferredSize(rect, axis)
                            : rect.rect.size[axis];

                        if (contentSize < size)
                            contentSize = size;
                    }
                }
                else
                {
                    // When both modes are Unconstrained, the current sizeDelta is reported as the
                    // preferred size and no margins are added.
                    _preferSize[axis] = rectTransform.sizeDelta[axis];
                    return;
                }
            }
            else
            {
                var counted = 0;
                for (int i = 0; i < rectTransform.childCount; i++)
                {
                    var rect = rectTransform.GetChild(i) as RectTransform;

                    if (rect == null || rect.gameObject.activeInHierarchy == false) continue;

                    var igr = rect.GetComponent<ILayoutIgnorer>();

                    if (igr != null && igr.ignoreLayout) continue;

                    float size;

                    if (get_layoutelement(rect, axis) != null)
                    {
                        size = fitMode == ContentSizeFitter.FitMode.PreferredSize
                            ? LayoutUtility.GetPreferredSize(rect, axis)
                            : LayoutUtility.GetMinSize(rect, axis);
                    }
                    else
                    {
                        size = rect.rect.size[axis];
                    }

                    // Space goes before each counted child after the first, so n counted children
                    // get n-1 gaps.
                    if (counted++ > 0)
                        size += _space[axis];

                    contentSize += size;
                }
            }

            float margin = axis == 0 ? _margin.x + _margin.y : _margin.z + _margin.w;

            // For example, children of 100 and 50, space 5 and margins 10+10 give 100+5+50+20 =
            // 175.
            _preferSize[axis] = contentSize + margin;
        }


        void ILayoutElement.CalculateLayoutInputHorizontal()
        {
            calculate_layout_input(0);
        }

        void ILayoutElement.CalculateLayoutInputVertical()
        {
            calculate_layout_input(1);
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

        /// <summary>
        /// Runs each layout element's input calculation for the axis so its values are current. It
        /// then returns the element with the highest layoutPriority, taking the earliest one on
        /// ties, or null when the child has none.
        /// </summary>
        private static ILayoutElement get_layoutelement(Component child, int axis)
        {
            using (var r = new RecycleListVO<ILayoutElement>())
            {
                child.GetComponents<ILayoutElement>(r.list);

                ILayoutElement highest = null;
                for (int i = 0; i < r.list.Count; i++)
                {
                    var layout = r.list[i];
                    if (axis == 0)
                        layout.CalculateLayoutInputHorizontal();
                    else
                        layout.CalculateLayoutInputVertical();

                    if (highest == null || layout.layoutPriority > highest.layoutPriority)
                        highest = layout;
                }

                return highest;
            }
        }

        /// <summary>
        /// True when there is no parent or when the parent has no ILayoutGroup component.
        /// </summary>
        private bool isRootLayoutGroup
        {
            get
            {
                if (!transform.parent)
                    return true;

                return transform.parent.GetComponent(typeof(ILayoutGroup)) == null;
            }
        }
    }
}
