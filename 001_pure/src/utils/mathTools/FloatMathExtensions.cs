/*
 * Compares numbers according to a ValueCompareType chosen at runtime and offers small integer and
 * float helpers. The float and int overloads widen to double and share one switch.
 */
using System;
using pure.utils.enumeration;

namespace pure.utils.mathTools
{
    public static class FloatMathExtensions
    {
        public static bool Compare(this float a, float b, ValueCompareType type)
        {
            // Float widens to double exactly, so the result matches comparing the floats directly.
            return Compare((double)a, b, type);
        }

        public static bool Compare(this double a, double b, ValueCompareType type)
        {
            switch (type)
            {
                case ValueCompareType.Less: return a < b;
                case ValueCompareType.LessEqual: return a <= b;
                // Exact equality with no tolerance; a NaN operand makes every case false except
                // NotEqual.
                case ValueCompareType.Equal: return a == b;
                case ValueCompareType.GreatEqual: return a >= b;
                case ValueCompareType.Great: return a > b;
                case ValueCompareType.NotEqual: return a != b;
                // An enum value outside the six cases throws rather than returning false.
                default: throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        public static bool Compare(this int a, int b, ValueCompareType type)
        {
            // Every int converts to double exactly, so widening loses nothing.
            return Compare((double)a, b, type);
        }

        public static float Sqr(this float v)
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
