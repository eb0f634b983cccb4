using System.Collections.Generic;
using UnityEngine;

namespace pure.utils.mathTools
{
    public static class RectMath2F
    {
        /// <summary>
        /// The smallest rect holding every point; Rect.zero for no points.
        /// </summary>
        public static Rect CaculateBoundary(IList<Vector2> points)
        {
            if (points.Count == 0)
                return Rect.zero;
            Vector2 min = points[0], max = points[0];
            for (var i = 1; i < points.Count; i++)
            {
                min = Vector2.Min(min, points[i]);
                max = Vector2.Max(max, points[i]);
            }

            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        public static Rect Extend(this Rect r, float x, float y)
        {
            return Rect.MinMaxRect(r.xMin - x, r.yMin - y, r.xMax + x, r.yMax + y);
        }

        public static Rect CaculateBoundary(this IList<Vector3> points)
        {
            if (points.Count == 0)
                return Rect.zero;
            Vector2 min = points[0], max = points[0];
            for (var i = 1; i < points.Count; i++)
            {
                min = Vector2.Min(min, points[i]);
                max = Vector2.Max(max, points[i]);
            }

            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }
}
