using UnityEngine;

namespace pure.utils.mathTools
{
    public static class Perspective
    {
        /// <summary>
        /// Fills planes with the six frustum planes (left, right, bottom, top, near, far) of a
        /// projection * view matrix, normals pointing inward.
        /// </summary>
        public static void FromMatrix(Matrix4x4 m, Plane[] planes)
        {
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2;
                float s = i % 2 == 0 ? 1f : -1f;
                var n = new Vector3(m[3] + s * m[row], m[7] + s * m[row + 4], m[11] + s * m[row + 8]);
                float d = m[15] + s * m[row + 12], len = n.magnitude;
                planes[i] = new Plane(n / len, d / len);
            }
        }
    }
}
