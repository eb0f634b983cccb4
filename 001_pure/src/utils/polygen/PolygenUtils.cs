using System;
using System.Collections.Generic;
using pure.utils.mathTools;
using UnityEngine;
using Random = System.Random;

namespace pure.utils.polygen
{
    /// <summary>
    /// Polygon helpers on the xz plane (a Vector2's y is world z).
    /// </summary>
    public static class PolygenUtils
    {
        private static readonly Random s_random = new Random();

        public static bool InsideTriangle(Vertex[] vertices, Vector2 p, int a, int b, int c)
        {
            var va = vertices[a].ToVec2();
            var vb = vertices[b].ToVec2();
            var vc = vertices[c].ToVec2();
            var d1 = VectorMath.Cross(vb - va, p - va);
            var d2 = VectorMath.Cross(vc - vb, p - vb);
            var d3 = VectorMath.Cross(va - vc, p - vc);
            var neg = d1 < 0 || d2 < 0 || d3 < 0;
            var pos = d1 > 0 || d2 > 0 || d3 > 0;
            return !(neg && pos);
        }

        /// <summary>
        /// Moves every edge of the closed polygon src outward by width (inward when negative) and
        /// writes the new corners to result.
        /// </summary>
        public static void Expend(IList<Vector3> src, IList<Vector3> result, float width)
        {
            var n = src.Count;
            float area = 0;
            for (int i = 0, j = n - 1; i < n; j = i++)
                area += VectorMath.Cross(src[j].ToVec2(), src[i].ToVec2());
            // GetPerp turns left, which points inward on a counter-clockwise polygon.
            var side = area > 0 ? -1 : 1;
            for (var i = 0; i < n; i++)
            {
                var prev = src[(i + n - 1) % n];
                var cur = src[i];
                var next = src[(i + 1) % n];
                var n1 = (cur - prev).ToVec2().normalized.GetPerp() * side;
                var n2 = (next - cur).ToVec2().normalized.GetPerp() * side;
                var mid = (n1 + n2).normalized;
                var cos = VectorMath.Dot(mid, n1);
                result.Add(cur + (mid * (cos > 0.1f ? width / cos : width)).ToVec3());
            }
        }

        /// <summary>
        /// A uniform random point on the triangulated polygon: a triangle picked by area, then a
        /// point inside it. Uses a shared generator when rand is null.
        /// </summary>
        public static Vector3 RandomPosition3(this Vertex[] vertices, Triangle[] triangles, Random rand)
        {
            rand = rand ?? s_random;
            float total = 0;
            for (var i = 0; i < triangles.Length; i++)
                total += tri_area(vertices, triangles[i]);
            var pick = (float) rand.NextDouble() * total;
            var t = triangles[triangles.Length - 1];
            for (var i = 0; i < triangles.Length; i++)
            {
                pick -= tri_area(vertices, triangles[i]);
                if (pick > 0) continue;
                t = triangles[i];
                break;
            }
            var u = (float) rand.NextDouble();
            var v = (float) rand.NextDouble();
            if (u + v > 1)
            {
                u = 1 - u;
                v = 1 - v;
            }
            var a = vertices[t.a].ToVec();
            return a + (vertices[t.b].ToVec() - a) * u + (vertices[t.c].ToVec() - a) * v;
        }

        private static float tri_area(Vertex[] vertices, Triangle t)
        {
            var a = vertices[t.a].ToVec2();
            return Math.Abs(VectorMath.Cross(vertices[t.b].ToVec2() - a, vertices[t.c].ToVec2() - a)) * 0.5f;
        }

        /// <summary>
        /// Clips subject by the convex polygon clip into result (Sutherland-Hodgman); true when
        /// the overlap has an area.
        /// </summary>
        public static bool Overlap(IList<Vector2> subject, IList<Vector2> clip, IList<Vector2> result)
        {
            result.Clear();
            var input = new List<Vector2>(subject);
            float area = 0;
            for (int i = 0, n = clip.Count; i < n; i++)
                area += VectorMath.Cross(clip[i], clip[(i + 1) % n]);
            for (int i = 0, n = clip.Count; i < n && input.Count > 0; i++)
            {
                Vector2 a = clip[i], b = clip[(i + 1) % n];
                var output = new List<Vector2>();
                for (int j = 0, m = input.Count; j < m; j++)
                {
                    Vector2 p = input[j], q = input[(j + 1) % m];
                    float dp = VectorMath.Cross(b - a, p - a) * area, dq = VectorMath.Cross(b - a, q - a) * area;
                    if (dp >= 0) output.Add(p);
                    if ((dp >= 0) != (dq >= 0)) output.Add(p + (q - p) * (dp / (dp - dq)));
                }
                input = output;
            }
            foreach (var p in input) result.Add(p);
            return result.Count >= 3;
        }
    }
}
