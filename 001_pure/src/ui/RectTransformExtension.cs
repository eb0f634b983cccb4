using UnityEngine;

namespace pure.ui
{
    public static class RectTransformExtension
    {
        public static Rect GetBounds(this RectTransform t, RectTransform relative = null)
        {
            var r = t.rect;
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 4; i++)
            {
                var p = t.TransformPoint(new Vector3((i & 1) == 0 ? r.xMin : r.xMax, (i & 2) == 0 ? r.yMin : r.yMax));
                if (relative) p = relative.InverseTransformPoint(p);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }
}
