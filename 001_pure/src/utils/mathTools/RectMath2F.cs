/*
 * Rectangle helpers for 2D geometry: bounding rects of point sets, growing a rect, cutting a
 * direction at a rect border and clipping a polygon to a rect. The boundary overloads all grow a
 * min and a max corner point by point and then build the rect from them.
 */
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
            // An empty list gives Rect.zero rather than an inverted rect.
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
            // Grows each side on its own, so width grows by 2x. (0,0,10,10) extended by 1,2 spans
            // -1..11 in x and -2..12 in y.
            return Rect.MinMaxRect(r.xMin - x, r.yMin - y, r.xMax + x, r.yMax + y);
        }

        public static Rect CaculateBoundary(this IList<Vector3> points)
        {
            if (points.Count == 0)
                return Rect.zero;
            // The Vector3 points convert to Vector2, so only x and y count and z is dropped.
            Vector2 min = points[0], max = points[0];
            for (var i = 1; i < points.Count; i++)
            {
                min = Vector2.Min(min, points[i]);
                max = Vector2.Max(max, points[i]);
            }

            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        public static Rect CaculateBoundary(IList<UIVertex> points)
        {
            Vector2 min = points[0].position, max = min;
            for (int i = 1; i < points.Count; i++)
            {
                min = Vector2.Min(min, points[i].position);
                max = Vector2.Max(max, points[i].position);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        /// <summary>
        /// When center + dir lies outside rect, cross is dir shortened to reach the border.
        /// </summary>
        public static bool Interset(Rect rect, Vector2 center, Vector2 dir, out Vector2 cross)
        {
            // t is the fraction of dir that reaches the nearest border it heads toward. For a rect
            // over 0..10, centre (5,5) and dir (10,0), t = (10-5)/10 = 0.5, cross is (5,0) and the
            // result is true.
            float t = float.MaxValue;
            if (dir.x > 0) t = Mathf.Min(t, (rect.xMax - center.x) / dir.x);
            else if (dir.x < 0) t = Mathf.Min(t, (rect.xMin - center.x) / dir.x);
            if (dir.y > 0) t = Mathf.Min(t, (rect.yMax - center.y) / dir.y);
            else if (dir.y < 0) t = Mathf.Min(t, (rect.yMin - center.y) / dir.y);
            // A zero dir leaves t at float.MaxValue, so cross is dir itself and the result is
            // false.
            cross = t < 1 ? dir * t : dir;
            return t < 1;
        }

        /// <summary>
        /// The part of the polygon inside rect.
        /// </summary>
        public static Vector2[] PolygenIntersect(IList<Vector2> polygon, Rect rect)
        {
            // The rect corners in order from bottom-left through top-left, top-right to
            // bottom-right, used as the clip polygon.
            var clip = new[] {new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMin, rect.yMax), new Vector2(rect.xMax, rect.yMax), new Vector2(rect.xMax, rect.yMin)};
            var result = new List<Vector2>();
            // Overlap writes the clipped polygon's points into result.
            pure.utils.polygen.PolygenUtils.Overlap(polygon, clip, result);
            return result.ToArray();
        }
    }
}
