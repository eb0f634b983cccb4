/*
 * Plane and triangle queries in 3D: the normal and the Ax+By+Cz+D coefficients of a plane through
 * three points, where a line along a direction meets that plane, and a line–triangle test that
 * also yields barycentric weights. CaculateNormal reuses one static Plane and overwrites it on
 * every call; the other methods keep no state. IsLineIntersection is built on CaculateABCD, and
 * the point-returning IntersectTriangle wraps the overload that returns t, u and v.
 */
using System;
using UnityEngine;

namespace pure.utils.mathTools
{
    public class PlaneMath3F
    {
        private static Plane helpP = new Plane(Vector3.up, Vector3.zero);
        /// <summary>
        /// 获取平面法线
        /// </summary>
        /// <param name="v0"></param>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static Vector3 CaculateNormal(Vector3 v0, Vector3 v1, Vector3 v2)
        {
            // Set3Points yields the unit normal of cross(v1-v0, v2-v0), the reverse winding of the
            // vector CaculateABCD builds.
            helpP.Set3Points(v0, v1, v2);
            return helpP.normal;
        }

        // Ax+By+Cz+D=0
        // 根据三点求System.Numerics.Plane的方法
        public static Vector4 CaculateABCD(Vector3 v0, Vector3 v1, Vector3 v2)
        {
            // v0=(0,0,0), v1=(1,0,0), v2=(0,0,1) give cross (0,1,0) and w 0, which is the plane
            // y=0. The vector is not normalized; its length is twice the triangle's area.
            var cross = Vector3.Cross(v2 - v0, v1 - v0);
            return new Vector4()
            {
                x = cross.x,
                y = cross.y,
                z = cross.z,
                w = -(cross.x * v0.x + cross.y * v0.y + cross.z * v0.z),
            };
        }
        
        //包含abc的平面方程  ax+by+cz+d =0
        public static bool IsLineIntersection(Vector3 start, Vector3 dir, Vector3 a, Vector3 b, Vector3 c, out Vector3 inter)
        {
            //有两种实现方式,法向量求出来的D值是符号相反的，但计算数据是一致的
            var ad = CaculateABCD(a, b, c);
            Vector3 normal = ad;
            float normalLength = normal.magnitude;
            normal.Normalize();
            dir.Normalize();
            // D is divided by the same length as the normal so the plane equation still holds. A
            // degenerate triangle leaves a zero normal, so division becomes zero and the method
            // returns false.
            float d = normalLength > 0 ? ad.w / normalLength : ad.w;
            
            float division = Vector3.Dot(normal, dir);//分母
    
            inter = new Vector3();
    
            if(division.Equals(0))
                return false;
    
            // dir is unit length, so t is the signed distance from start along dir and may be
            // negative. For example, start (0,5,0) with dir (0,-2,0) against the y=0 plane gives
            // t=5 and inter (0,0,0).
            float t = (-d - Vector3.Dot(normal, start)) / division;
            inter.Set(start.x + t * dir.x, start.y + t * dir.y, start.z + t * dir.z);
    
            return true;
        }
        
        
        public static bool IntersectTriangle(Vector3 start, Vector3 dir, Vector3 v0, Vector3 v1, Vector3 v2, out Vector3 point)
        {
            float t, u, v;
            if (IntersectTriangle(start, dir, v0, v1, v2, out t, out u, out v))
            {
                // t is measured in units of dir's length, which is not normalized on this path.
                point = start + dir * t;
                return true;
            }
            else
            {
                point = Vector3.zero;
                return false;
            }
        }

        public static bool IntersectTriangle(Vector3 start, Vector3 dir, Vector3 v0, Vector3 v1, Vector3 v2, out float t, out float u, out float v)
        {
            t = u = v = 0;
            Vector3 e1 = v1 - v0;
            Vector3 e2 = v2 - v0;
            Vector3 p = Vector3.Cross(dir, e2);
            float det = Vector3.Dot(e1, p);
            Vector3 r;
            // The sign is folded into r so det stays positive and both faces of the triangle
            // count; the bounds below can then compare against det without dividing first.
            if (det > 0)
            {
                r = start - v0;
            }
            else
            {
                r = v0 - start;
                det = -det;
            }

            const float EPSILON = 0.00001f;
            const float ONE = 1f;
            // A near-zero det means dir lies in the triangle's plane or the triangle is
            // degenerate.
            if (det < EPSILON)
                return false;

            u = Vector3.Dot(r, p);
            // u and v are still scaled by det here; u in 0..det and u+v ≤ det together form the
            // barycentric inside test.
            if (u < 0 || u > det)
                return false;

            Vector3 q = Vector3.Cross(r, e1);
            v = Vector3.Dot(dir, q);
            if (v < 0 || u + v > det)
                return false;

            t = Vector3.Dot(e2, q);
            float fInvDet = ONE / det;
            // Values are divided only after acceptance: u and v become the weights of v1 and v2,
            // and t the distance along dir in units of its length, returned whatever its sign.
            t = t * fInvDet;
            u = u * fInvDet;
            v = v * fInvDet;

            return true;
        }
    }
}
