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
    }
}
