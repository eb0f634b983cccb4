using UnityEngine;

namespace pure.utils.mathTools
{
    public static class MatrixUtils
    {
        /// <summary>
        /// Shear in the xy plane: x leans by skew.x degrees along y, y by skew.y degrees along x.
        /// </summary>
        public static Matrix4x4 Skew(Vector2 skew)
        {
            var m = Matrix4x4.identity;
            m.m01 = Mathf.Tan(skew.x * Mathf.Deg2Rad);
            m.m10 = Mathf.Tan(skew.y * Mathf.Deg2Rad);
            return m;
        }

        /// <summary>
        /// Projects points along dir onto the plane through point with the given normal.
        /// </summary>
        public static Matrix4x4 CalcShadowMatrix(Vector3 normal, Vector3 point, Vector3 dir)
        {
            var nd = Vector3.Dot(normal, dir);
            var d = -Vector3.Dot(normal, point);
            var m = Matrix4x4.identity;
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                    m[r + 4 * c] -= dir[r] * normal[c] / nd;
                m[r + 12] = -dir[r] * d / nd;
            }
            return m;
        }

        /// <summary>
        /// Applies a rotation by the euler angles around pivot after m.
        /// </summary>
        public static void Rotate(ref Matrix4x4 m, Vector3 euler, Vector3 pivot)
        {
            m = Matrix4x4.TRS(pivot, Quaternion.Euler(euler), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * m;
        }

        /// <summary>
        /// Turns rect about its centre by rotate degrees.
        /// </summary>
        public static Matrix4x4 BuildGradientBox(Rect rect, float rotate)
        {
            Vector3 c = rect.center;
            return Matrix4x4.TRS(c, Quaternion.Euler(0, 0, rotate), Vector3.one) * Matrix4x4.TRS(-c, Quaternion.identity, Vector3.one);
        }
    }
}
