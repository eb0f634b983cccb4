/*
 * A ScrollRect that can move its content so a target point sits at the viewport centre, then clamp
 * the result.
 */
using UnityEngine;
using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// ScrollRect with stepped scrolling settings and ScrollTo, which centres a world point in the
    /// viewport along the enabled axes.
    /// </summary>
    public abstract class ScrollRect_Dll : ScrollRect
    {
        public Vector2 stepSize = Vector2.zero;
        public Vector2 stepSensitivity = Vector2.one;
        public int maxSteps = 10;
        public bool restrictToTheBounds = true;

        public void ScrollTo(RectTransform target)
        {
            ScrollTo(target.TransformPoint(target.rect.center));
        }

        public void ScrollTo(Vector3 worldPoint)
        {
            if (!content) return;
            var view = viewport ? viewport : (RectTransform) transform;
            // The gap is in viewport-local units: a point at (100, -40) with the centre at (0, 0)
            // gives (-100, 40), which shifts the content left and up.
            Vector2 offset = view.rect.center - (Vector2) view.InverseTransformPoint(worldPoint);
            if (!horizontal) offset.x = 0;
            if (!vertical) offset.y = 0;
            content.anchoredPosition += offset;
            // Clamping normalizedPosition to 0..1 stops the content scrolling past either end.
            if (restrictToTheBounds)
            {
                var p = normalizedPosition;
                normalizedPosition = new Vector2(Mathf.Clamp01(p.x), Mathf.Clamp01(p.y));
            }
        }
    }
}
