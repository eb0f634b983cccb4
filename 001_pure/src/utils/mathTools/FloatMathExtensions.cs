namespace pure.utils.mathTools
{
    public static class FloatMathExtensions
    {
        public static float Sqr(float v)
        {
            return v * v;
        }

        /// <summary>
        /// The smallest power of two not below v, e.g. 300 gives 512; 1 for v of 1 or less.
        /// </summary>
        public static int GetNextPow(this int v)
        {
            var r = 1;
            while (r < v)
                r <<= 1;
            return r;
        }
    }
}
