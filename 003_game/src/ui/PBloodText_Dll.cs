/*
 * Lays out its active children left to right and sizes itself to fit, acting as both a layout
 * element and a layout group. It also holds the start, end, curve and duration settings of a
 * floating text effect. The layout system calls CalculateLayoutInput* to measure the summed widths
 * plus spacing and the tallest height into _preferSize. It then calls SetLayout*, which places the
 * children, resizes this rect and marks those properties as driven through _tracker. set_dirty
 * asks for a rebuild on enable and on child changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.ui
{
public abstract class PBloodText_Dll : UIBehaviour, ILayoutElement, ILayoutGroup
{
    public Vector3 start = Vector3.zero;
    public Vector3 end = Vector3.zero;
    [Range(0f, 1f)]
    public float percentOffset = 0f;
    public float maxOffset = 10f;
    public AnimationCurve xCurve = new AnimationCurve();
    public AnimationCurve yCurve = new AnimationCurve();
    public AnimationCurve zCurve = new AnimationCurve();
    public AnimationCurve scaleCurve = new AnimationCurve();
    public AnimationCurve alphaCurve = new AnimationCurve();
    /// <summary>
    /// Holds xCurve, yCurve and zCurve by axis index; it is filled in OnEnable, so entries are null
    /// before the first enable.
    /// </summary>
    public AnimationCurve[] corrdCurves { get; } = new AnimationCurve[3];
    public Vector2 space = Vector2.zero;
    
    [Range(0.1f, 5f)]
    public float duration = 0.5f;
    
    
    public RectTransform rectTransform 
    {
        get {
            if (!_rect)
            {
                _rect = GetComponent<RectTransform>();
            }

            return _rect;
        }
    }


    protected override void OnEnable()
    {
        base.OnEnable();
        corrdCurves[0] = xCurve;
        corrdCurves[1] = yCurve;
        corrdCurves[2] = zCurve;
        set_dirty();
    }

    /// <summary>
    /// Does nothing when no canvasGroup is assigned.
    /// </summary>
    public void SetAlpha(float val)
    {
        if (canvasGroup)
        {
            canvasGroup.alpha = val;
        }
    }

    public void CalcOffset(float height, out Vector3 v0, out Vector3 v1)
    {
        v0 = start;
        v1 = end;
        // Example: height 40, percentOffset 0.5 and maxOffset 10 give offset min(10,20)=10, so
        // v0.y rises by 10 and v1.y by 20.
        var offset = Mathf.Min(maxOffset, height * percentOffset);
        v0.y += offset;
        v1.y += offset + offset;
    }
    
    private Vector2 _preferSize = Vector2.zero;

    private void handle_self_fitting_along_axis(int axis)
    {
        float size = 0;
        if (axis == 0)
        {
            float pos = 0;
            for (int i = 0, imax = rectTransform.childCount; i < imax; ++i)
            {
                var child = rectTransform.GetChild(i) as RectTransform;
                if (!child || child == null || !child.gameObject.activeInHierarchy)
                    continue;

                var ignoreLayout = child.GetComponent<ILayoutIgnorer>();
                if (ignoreLayout != null && ignoreLayout.ignoreLayout)
                    continue;

                // Uses the child's preferred width when it has a layout element, otherwise its
                // current rect width.
                var childSizeWidth = child.GetComponent<ILayoutElement>() != null
                    ? LayoutUtility.GetPreferredWidth(child)
                    : child.rect.size[axis];

                _tracker.Add(this, child, DrivenTransformProperties.AnchoredPositionX);
                // Each child is pinned to the left edge at the running position. Spacing follows
                // every child, including the last. Example: widths 30 and 50 with space.x 5 place
                // children at 0 and 35 and give a total width of 90.
                child.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, pos, childSizeWidth);
                childSizeWidth += space[axis];
                pos += childSizeWidth;
                size += childSizeWidth;
            }
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            _tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaX);
        }
        else
        {
            for (int i = 0, imax = rectTransform.childCount; i < imax; ++i)
            {
                var child = rectTransform.GetChild(i) as RectTransform;
                if (!child || child == null || !child.gameObject.activeInHierarchy)
                    continue;

                var ignoreLayout = child.GetComponent<ILayoutIgnorer>();
                if (ignoreLayout != null && ignoreLayout.ignoreLayout)
                    continue;

                var childSizeHeight = child.GetComponent<ILayoutElement>() != null
                    ? LayoutUtility.GetPreferredHeight(child)
                    : child.rect.size[axis];
                
                // Vertically, each child's anchored y is reset to 0, and the height becomes that
                // of the tallest child.
                var anchor = child.anchoredPosition; anchor.y = 0;
                child.anchoredPosition = anchor;
                _tracker.Add(this, child, DrivenTransformProperties.AnchoredPositionY);
                if (size < childSizeHeight)
                    size = childSizeHeight;
            }
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size); 
            _tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaY);
        }
    }

    protected virtual void OnTransformChildrenChanged()
    {
        set_dirty();
    }
    
    private void calculate_layout_input(int axis)
    {
        float size = 0;
        if (axis == 0)
        {
            for (int i = 0, imax = rectTransform.childCount; i < imax; ++i)
            {
                var child = rectTransform.GetChild(i) as RectTransform;
                if (!child || child == null || !child.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var ignoreLayout = child.GetComponent<ILayoutIgnorer>();
                if (ignoreLayout != null && ignoreLayout.ignoreLayout)
                    continue;

                var childSizeWidth = child.GetComponent<ILayoutElement>() != null
                    ? LayoutUtility.GetPreferredWidth(child)
                    : child.rect.size[axis];

                childSizeWidth += space[axis];
                size += childSizeWidth;
            }
            _preferSize[axis] = size;
        }
        else
        {
            for (int i = 0, imax = rectTransform.childCount; i < imax; ++i)
            {
                var child = rectTransform.GetChild(i) as RectTransform;

                if (!child || child == null || !child.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var ignoreLayout = child.GetComponent<ILayoutIgnorer>();
                if (ignoreLayout != null && ignoreLayout.ignoreLayout)
                    continue;

                var childSizeHeight = child.GetComponent<ILayoutElement>() != null
                    ? LayoutUtility.GetPreferredHeight(child)
                    : child.rect.size[axis];

                if (size < childSizeHeight)
                    size = childSizeHeight;
            }
            _preferSize[axis] = size;
        }
    }

    public void CalculateLayoutInputHorizontal()
    {
        calculate_layout_input(0);
    }

    public void CalculateLayoutInputVertical()
    {
        calculate_layout_input(1);
    }

    public virtual void SetLayoutHorizontal()
    {
        // The tracker is cleared only here because the horizontal pass runs before the vertical
        // one, so both passes add to the same driven set.
        _tracker.Clear();
        handle_self_fitting_along_axis(0);
    }

    public virtual void SetLayoutVertical()
    {
        handle_self_fitting_along_axis(1);
    }

    /// <summary>
    /// Minimum and preferred sizes report the same measured value; the flexible sizes return -1, so
    /// they claim no flexible space.
    /// </summary>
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

    private RectTransform _rect;
    public CanvasGroup canvasGroup;

    private void set_dirty()
    {
        if (!IsActive())
            return;

        // If layout is already rebuilding, the mark is delayed one frame by a coroutine so it
        // lands in a later pass.
        if (!CanvasUpdateRegistry.IsRebuildingLayout())
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        else
            StartCoroutine(delayed_set_dirty(rectTransform));
    }

    /// <summary>
    /// The coroutine runs on this component, so disabling the component before the next frame drops
    /// the delayed mark.
    /// </summary>
    private static IEnumerator delayed_set_dirty(RectTransform rect)
    {
        yield return null;
        LayoutRebuilder.MarkLayoutForRebuild(rect);
    }

    private DrivenRectTransformTracker _tracker;
}
}
