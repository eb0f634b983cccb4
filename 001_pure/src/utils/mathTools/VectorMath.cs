/*
 * Vector helpers that treat the xz plane as the ground: ToVec2 drops height and ToVec3 restores it
 * as 0, and most 2D routines work on those (x, z) pairs. Headings are degrees measured from +z
 * toward +x, from 0 to 360; CalcOrientation, Rotate and InSector all use this convention. The
 * segment distance routines all go through the 3D NearestToSegment. The static arrays are shared
 * scratch buffers, so each user overwrites what the last one left.
 */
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

        /// <summary>
        /// The z of the 3D cross product: positive when b lies counter-clockwise of a, so (1,0)
        /// with (0,1) gives 1.
        /// </summary>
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
        public static Vector2 GetPerp(this Vector2 v)
        {
            return new Vector2(-v.y, v.x);
        }

        /// <summary>
        /// The part of v along onto; zero when onto is zero.
        /// </summary>
        public static Vector2 Projection(Vector2 v, Vector2 onto)
        {
            var sqr = onto.sqrMagnitude;
            // Example: v=(2,3) onto (4,0) gives dot 8 and sqr 16, so the result is (2,0).
            return sqr > 0 ? onto * (Dot(v, onto) / sqr) : Vector2.zero;
        }

        public static float SqrDistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            // The Vector2 arguments widen to Vector3 with z=0, so the 3D nearest-point routine
            // gives the planar answer.
            return (NearestToSegment(p, a, b) - (Vector3) p).sqrMagnitude;
        }

        public static Vector3 ToVec3(this Vector2 v)
        {
            return new Vector3(v.x, 0, v.y);
        }

        /// <summary>
        /// Turns v about the world y axis; a positive angle swings +z toward +x, so 90 turns
        /// (0,0,1) into (1,0,0).
        /// </summary>
        public static Vector3 Rotate(this Vector3 v, float angle)
        {
            return Quaternion.Euler(0, angle, 0) * v;
        }

        public static Vector3 RotateTo(Vector3 v, Vector3 dir)
        {
            // Turns v by dir's heading, so a vector built facing +z ends up facing dir: v=(0,0,1)
            // with dir=(1,0,0) gives (1,0,0).
            return Rotate(v, dir.CalcOrientation());
        }

        /// <summary>
        /// Snaps the horizontal direction to the nearest of count equal steps and keeps the
        /// horizontal length and y; count 8 turns (1,0,2), at about 26.6°, into 45° with length √5,
        /// about (1.58,0,1.58).
        /// </summary>
        public static Vector3 IntDegree(this Vector3 v, int count)
        {
            var step = 360f / count;
            var a = Mathf.Round(Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg / step) * step * Mathf.Deg2Rad;
            var len = new Vector2(v.x, v.z).magnitude;
            return new Vector3(Mathf.Sin(a) * len, v.y, Mathf.Cos(a) * len);
        }

        /// <summary>
        /// Scratch corners shared by callers that fill and read them within one call.
        /// </summary>
        public static readonly Vector3[] verts = new Vector3[4];
        /// <summary>
        /// A four-element UIVertex buffer held statically, so every user shares the same entries.
        /// </summary>
        public static readonly UIVertex[] vertex = new UIVertex[4];

        /// <summary>
        /// True when point lies on the xz plane within radius of center and within halfAngle
        /// degrees of the orientation orient.
        /// </summary>
        public static bool InSector(Vector3 point, ref readonly Vector3 center, float orient, float halfAngle, float radius)
        {
            var d = (point - center).ToVec2();
            if (d.sqrMagnitude > radius * radius) return false;
            // The point at the center counts as inside, and the check also keeps CalcOrientV2 away
            // from a zero vector; DeltaAngle handles wrap-around, so orient 350 and a heading of
            // 10 differ by 20.
            return d.sqrMagnitude == 0 || Mathf.Abs(Mathf.DeltaAngle(orient, CalcOrientV2(d))) <= halfAngle;
        }

        public static float CalcOrientation(this Vector3 v)
        {
            return CalcOrientV2(v.ToVec2());
        }

        public static float CalcOrientV2(this Vector2 v)
        {
            // acos of y over the length gives 0..180 measured from +y (world z), and negative x
            // mirrors it to 180..360, so (-1,0) gives 270.
            var a = (float) Math.Acos(v.y / v.magnitude) * Mathf.Rad2Deg;
            return v.x < 0 ? 360 - a : a;
        }

        public static float LimitAngle(float angle, float support, float offset)
        {
            // Rounds to the nearest offset + k·support: angle 50, support 30, offset 10 gives 40.
            return Mathf.Round((angle - offset) / support) * support + offset;
        }

        public static bool IsNaN(Vector3 v)
        {
            return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
        }

        public static bool IsNaN(this Matrix4x4 m)
        {
            // The Matrix4x4 indexer 0..15 reaches all sixteen elements.
            for (var i = 0; i < 16; i++)
                if (float.IsNaN(m[i])) return true;
            return false;
        }

        public static string ToStringF(this Vector3 v)
        {
            return $"({v.x:F3}, {v.y:F3}, {v.z:F3})";
        }

        public static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            return Mathf.Sqrt(SqrDistanceToSegment(p, a, b));
        }

        public static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            return (NearestToSegment(p, a, b) - p).magnitude;
        }

        public static Vector3 NearestToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            var sqr = ab.sqrMagnitude;
            // The projection parameter is clamped to 0..1, so the result stays between a and b,
            // and a zero-length segment gives a; a=(0,0,0), b=(10,0,0), p=(15,3,0) gives t=1.5,
            // clamped to 1, so the result is b.
            var t = sqr > 0 ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / sqr) : 0;
            return a + ab * t;
        }

        /// <summary>
        /// Refilled on each InCamera(Bounds) call.
        /// </summary>
        private static readonly Plane[] s_planes = new Plane[6];

        public static bool InCamera(this Camera cam, Bounds bounds)
        {
            GeometryUtility.CalculateFrustumPlanes(cam, s_planes);
            return GeometryUtility.TestPlanesAABB(s_planes, bounds);
        }

        public static bool InCamera(this Camera cam, Vector3 position)
        {
            var v = cam.WorldToViewportPoint(position);
            // Viewport x and y from 0 to 1 cover the screen, edges included, and z>0 means in
            // front of the camera.
            return v.z > 0 && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1;
        }

        public static readonly Vector2[] uvs = new Vector2[4];

        /// <summary>
        /// The world position as a local point of rect seen through uiCam (null for overlay);
        /// false when it is behind worldCam.
        /// </summary>
        public static bool TryWorldToUI(Vector3 position, Camera worldCam, RectTransform rect, out Vector2 anchor)
        {
            return TryWorldToUI(position, worldCam, rect, null, out anchor);
        }

        public static bool TryWorldToUI(Vector3 position, Camera worldCam, RectTransform rect, Camera uiCam, out Vector2 anchor)
        {
            // anchor is written even for a point behind the camera; only the return value says
            // whether it can be used.
            var screen = worldCam.WorldToScreenPoint(position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screen, uiCam, out anchor);
            return screen.z > 0;
        }
    }
}
