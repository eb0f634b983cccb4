/*
 * Two-dimensional intersection and distance tests for segments, infinite lines and circles, all
 * static and stateless. The segment and line tests share one parametric scheme: a denominator from
 * the cross of the two direction vectors, zero when they are parallel, and ratios that place the
 * crossing along each direction, with 0..1 meaning inside the segment. SegmentDistance builds on
 * the boolean SegmentsIntersect. Both circle tests project the centre onto the line through a and
 * b, then step half a chord either way.
 */
using System;
using UnityEngine;

namespace pure.utils.mathTools
{
    public class LineMath2F
    {
        /// <summary>
        /// 判断两条线段是否相交，如果相交，返回交点。
        /// </summary>
        /// <param name="a">线段A的起点</param>
        /// <param name="b">线段A的终点</param>
        /// <param name="c">线段B的起点</param>
        /// <param name="d">线段B的终点</param>
        /// <param name="intersection">相交点</param>
        /// <returns></returns>
        public static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 intersection)
        {
            //分母
            float denominator = VectorMath.Cross(b - a, d - c);
            // Only an exact zero counts as parallel; any nonzero denominator, however small, goes
            // on to the divisions below.
            if (!denominator.Equals(0)) //平行或重合
            {
                float numerator1 = VectorMath.Cross(d - c, a - c);
                float numerator2 = VectorMath.Cross(b - a, a - c);
                float f1 = numerator1 / denominator;
                float f2 = numerator2 / denominator;
                if (f1 >= 0 && f1 <= 1 && f2 >= 0 && f2 <= 1)
                {
                    intersection = a + (b - a) * f1;
                    return true;
                }
            }

            // Parallel, collinear and out-of-range cases all return false with a zero point, so
            // callers must test the result before using intersection.
            intersection = Vector2.zero;
            return false;
        }

        /// <summary>
        /// 判断两条线段是否相交。
        /// </summary>
        /// <param name="a">线段A的起点</param>
        /// <param name="b">线段A的终点</param>
        /// <param name="c">线段B的起点</param>
        /// <param name="d">线段B的终点</param>
        /// <returns></returns>
        public static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            //分母
            float denominator = VectorMath.Cross(b - a, d - c);
            if (!denominator.Equals(0)) //平行或重合
            {
                // Same test as the overload above, only without building the point; keep both in
                // step if the rule changes.
                float numerator1 = VectorMath.Cross(d - c, a - c);
                float numerator2 = VectorMath.Cross(b - a, a - c);
                float f1 = numerator1 / denominator;
                float f2 = numerator2 / denominator;
                if (f1 >= 0 && f1 <= 1 && f2 >= 0 && f2 <= 1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 两条线段间的距离
        /// </summary>
        /// <param name="a">线段A的起点</param>
        /// <param name="b">线段A的终点</param>
        /// <param name="c">线段B的起点</param>
        /// <param name="d">线段B的终点</param>
        /// <returns></returns>
        public static float SegmentDistance(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            if (SegmentsIntersect(a, b, c, d)) return 0;

            // When the segments don't cross, the nearest pair of points includes an endpoint of
            // one of them. So the minimum of the four endpoint-to-other-segment squared distances,
            // rooted once at the end, is the distance; the float.MaxValue seed never changes it.
            return (float) Math.Sqrt(Math.Min(Math.Min(Math.Min(Math.Min(float.MaxValue,
                    VectorMath.SqrDistanceToSegment(a, c, d)),
                VectorMath.SqrDistanceToSegment(b, c, d)),
            VectorMath.SqrDistanceToSegment(c, a, b)),
            VectorMath.SqrDistanceToSegment(d, a, b)));
        }

        /// <summary>
        /// 判断两条线段是否相交，没有则延长直线求交点
        /// </summary>
        /// <param name="a">线段A的起点</param>
        /// <param name="b">线段A的终点</param>
        /// <param name="c">线段B的起点</param>
        /// <param name="d">线段B的终点</param>
        /// <param name="intersection">相交点</param>
        /// <returns></returns>
        public static bool LineIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 intersection)
        {
            //分母
            float denominator = VectorMath.Cross(b - a, d - c);
            if (!denominator.Equals(0)) //平行或重合
            {
                float numerator1 = VectorMath.Cross(d - c, a - c);
                // f1 is not clamped to 0..1, so the point can lie on the extension of either
                // segment beyond its ends.
                float f1 = numerator1 / denominator;
                intersection = a + (b - a) * f1;
                return true;
            }

            intersection = Vector2.zero;
            return false;
        }

        /// <summary>
        /// 判断两条线段是否相交，没有则延长直线求交点
        /// </summary>
        /// <param name="a">线段A的起点</param>
        /// <param name="b">线段A的终点</param>
        /// <param name="c">线段B的起点</param>
        /// <param name="d">线段B的终点</param>
        /// <returns></returns>
        public static bool LineIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            //分母
            float denominator = VectorMath.Cross(b - a, d - c);
            // True whenever the lines are not exactly parallel, since non-parallel infinite lines
            // always cross somewhere.
            return !denominator.Equals(0);
        }


        /// <summary>
        /// 判断两条线段是否相交，没有则延长直线求交点
        /// </summary>
        /// <param name="a">直线A</param>
        /// <param name="b">直线B</param>
        /// <param name="inter">相交点</param>
        /// <returns></returns>
        public static bool LineIntersect(Line a, Line b, out Vector2 inter)
        {
            float denominator = VectorMath.Cross(b.direction, a.direction);
            // Set before the test so the parallel branch hands back a zero point.
            inter = Vector2.zero;
            if (!denominator.Equals(0))
            {
                // The scalar is the distance from a.point to the crossing along a.direction, in
                // units of that vector's length; b's own parameter is never computed.
                inter = a.point + a.direction * (VectorMath.Cross(b.direction, b.point - a.point) / denominator);
                return true;
            }

            return false;
        }


        public static int LineCircleIntersect(Vector2 a, Vector2 b, Vector2 c, float radius, out Vector2 segA,
            out Vector2 segB)
        {
            segA = segB = Vector2.zero;
            // projPoint is the foot of the perpendicular from centre c onto the infinite line
            // through a and b.
            Vector2 projPoint = VectorMath.Projection(c - a, b - a) + a;
            var segB2PointSqrMagnitude = (projPoint - c).sqrMagnitude;
            // Compared squared to avoid a root: a line farther than the radius misses the circle.
            if (segB2PointSqrMagnitude > FloatMathExtensions.Sqr(radius))
            {
                return 0;
            }

            // Half the chord by Pythagoras: a=(0,0), b=(1,0), c=(0,3), radius 5 give projPoint
            // (0,0), squared distance 9, halfLen 4, points (-4,0) and (4,0). At exact tangency
            // halfLen is 0, both outputs coincide and 2 is still returned.
            float halfLen = Mathf.Sqrt(FloatMathExtensions.Sqr(radius) - segB2PointSqrMagnitude);
            Vector2 dir = (b - a).normalized;
            segA = projPoint - dir * halfLen;
            segB = projPoint + dir * halfLen;
            return 2;
        }


        public static int SegmentCircleIntersect(Vector2 a, Vector2 b, Vector2 c, float radius, out Vector2 segA,
            out Vector2 segB)
        {
            segA = Vector2.zero;
            segB = Vector2.zero;
            Vector2 projPoint = VectorMath.Projection(c - a, b - a) + a;
            var segB2PointSqrMagnitude = (projPoint - c).sqrMagnitude;
            if (segB2PointSqrMagnitude > FloatMathExtensions.Sqr(radius))
            {
                return 0;
            }

            float halfLen = (float) Math.Sqrt((FloatMathExtensions.Sqr(radius) - segB2PointSqrMagnitude));
            Vector2 dir = (b - a).normalized;
            // Bit 0x1 marks segA as lying on the segment and 0x2 marks segB, so the result is 0,
            // 1, 2 or 3, and each output is zero when its bit is clear.
            int res = 0x0;
            segA = projPoint - dir * halfLen;
            // Parameter of segA along a→b, 0 at a and 1 at b. With the example above but b=(10,0),
            // segA=(-4,0) gives -0.4 and is dropped, segB=(4,0) gives 0.4 and is kept, so the
            // result is 2.
            float dot = VectorMath.Dot(segA - a, b - a) / (b - a).sqrMagnitude;
            if (dot >= 0 && dot <= 1)
            {
                res |= 0x1;
            }
            else
            {
                segA = Vector2.zero;
            }

            segB = projPoint + dir * halfLen;
            dot = VectorMath.Dot(segB - a, b - a) / (b - a).sqrMagnitude;
            if (dot >= 0 && dot <= 1)
            {
                res |= 0x2;
            }
            else
            {
                segB = Vector2.zero;
            }

            return res;
        }
    }
}
