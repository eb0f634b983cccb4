using System;
using UnityEngine;

namespace pure.utils.mathTools
{
    public static class VectorMath
    {
        /// <summary>
        /// The ground-plane part of a world position: x and z, dropping the height.
        /// </summary>
        public static Vector2 ToVec2(this Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        public static float Dot(Vector2 a, Vector2 b)
        {
            return a.x * b.x + a.y * b.y;
        }

        /// <summary>
        /// 1 when b lies counter-clockwise of a, -1 when clockwise, 0 when parallel.
        /// </summary>
        public static int Sign(Vector2 a, Vector2 b)
        {
            return Math.Sign(Cross(a, b));
        }

        /// <summary>
        /// v turned a quarter turn counter-clockwise.
        /// </summary>
        public static Vector2 GetPerp(Vector2 v)
        {
            return new Vector2(-v.y, v.x);
        }

        /// <summary>
        /// The part of v along onto; zero when onto is zero.
        /// </summary>
        public static Vector2 Projection(Vector2 v, Vector2 onto)
        {
            var sqr = onto.sqrMagnitude;
            return sqr > 0 ? onto * (Dot(v, onto) / sqr) : Vector2.zero;
        }

        public static float SqrDistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            var sqr = ab.sqrMagnitude;
            var t = sqr > 0 ? Mathf.Clamp01(Dot(p - a, ab) / sqr) : 0;
            return (a + ab * t - p).sqrMagnitude;
        }
    }
}
