using UnityEngine;

namespace pure.utils.mathTools
{
    public static class ShadowMath
    {
        /// <summary>
        /// Gives dst the view settings of src, so an extra camera sees what src sees.
        /// </summary>
        public static void CopySetting(this Camera src, Camera dst)
        {
            dst.CopyFrom(src);
        }
    }
}
