/*
 * Treats the shield as a flat segment width long, centred distance ahead of position along the
 * orient heading and lying across that heading. Every Hit call rebuilds the segment through
 * points, then tests it against a circle by squared distance, against a sector, or against a thick
 * segment, using the in_sector and cross helpers.
 */
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.entity
{
    public struct ShapeShield
    {
        public Vector3 position;
        public float orient;
        public float width;
        public float distance;

        private void points(out Vector2 a, out Vector2 b)
        {
            var forward = (Quaternion.Euler(0, orient, 0) * Vector3.forward).ToVec2();
            var center = position.ToVec2() + forward * distance;
            var right = new Vector2(-forward.y, forward.x) * (width * 0.5f);
            a = center - right;
            b = center + right;
        }

        public bool Hit(ShapeCircle circle)
        {
            points(out var a, out var b);
            return VectorMath.SqrDistanceToSegment(circle.position.ToVec2(), a, b) <= circle.radius * circle.radius;
        }

        /// <summary>
        /// Hits if an endpoint lies inside, if the shield crosses either straight edge of the
        /// sector, or if the shield's point nearest the sector origin lies inside; that last check
        /// catches a shield that cuts only the arc.
        /// </summary>
        public bool Hit(ShapeSector sector)
        {
            points(out var a, out var b);
            var o = sector.position.ToVec2();
            var half = sector.angle * 0.5f;
            var left = (Quaternion.Euler(0, sector.orient - half, 0) * Vector3.forward).ToVec2() * sector.radius;
            var right = (Quaternion.Euler(0, sector.orient + half, 0) * Vector3.forward).ToVec2() * sector.radius;
            if (in_sector(a, sector) || in_sector(b, sector)) return true;
            if (cross(a, b, o, o + left) || cross(a, b, o, o + right)) return true;
            var ab = b - a;
            var sqr = ab.sqrMagnitude;
            // Clamped projection of o onto ab: a=(0,0), b=(4,0), o=(1,3) gives 4/16, so t=0.25 and
            // the point is (1,0); a zero-length shield uses a itself.
            var t = sqr > 0 ? Mathf.Clamp01(VectorMath.Dot(o - a, ab) / sqr) : 0;
            return in_sector(a + ab * t, sector);
        }

        public bool Hit(ShapeSegment segment)
        {
            points(out var a, out var b);
            var p = segment.position.ToVec2();
            var q = (segment.position + segment.forward.normalized * segment.length).ToVec2();
            if (cross(a, b, p, q)) return true;
            // Two segments that don't cross are closest at one of the four endpoints, so the least
            // endpoint-to-segment squared distance is compared with half the thickness squared.
            var sqr = Mathf.Min(Mathf.Min(VectorMath.SqrDistanceToSegment(p, a, b), VectorMath.SqrDistanceToSegment(q, a, b)),
                Mathf.Min(VectorMath.SqrDistanceToSegment(a, p, q), VectorMath.SqrDistanceToSegment(b, p, q)));
            var half = segment.thickness * 0.5f;
            return sqr <= half * half;
        }

        private static bool in_sector(Vector2 p, ShapeSector sector)
        {
            var d = p - sector.position.ToVec2();
            if (d.sqrMagnitude > sector.radius * sector.radius) return false;
            if (d.sqrMagnitude <= 0) return true;
            var forward = (Quaternion.Euler(0, sector.orient, 0) * Vector3.forward).ToVec2();
            // Cosine test without acos: an angle of 90 gives cos 45 ≈ 0.707, so a point 30 degrees
            // off forward (0.866) passes and one 60 degrees off (0.5) fails.
            return VectorMath.Dot(forward, d) >= d.magnitude * Mathf.Cos(sector.angle * 0.5f * Mathf.Deg2Rad);
        }

        private static bool cross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            var d1 = VectorMath.Cross(b - a, c - a);
            var d2 = VectorMath.Cross(b - a, d - a);
            var d3 = VectorMath.Cross(d - c, a - c);
            var d4 = VectorMath.Cross(d - c, b - c);
            // Opposite or zero cross-product signs on both lines mean the segments intersect, so
            // touching endpoints count as a crossing.
            return d1 * d2 <= 0 && d3 * d4 <= 0;
        }
    }
}
