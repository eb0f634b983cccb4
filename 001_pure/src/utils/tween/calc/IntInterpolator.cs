/*
 * Blends ints in float space and rounds the result to the nearest whole number.
 */
using UnityEngine;

namespace pure.utils.tween.calc
{
    public class IntInterpolator : Interpolator<int>
    {
        internal static readonly IntInterpolator instance = new IntInterpolator();

        public override int Add(int lhs, int rhs)
        {
            return lhs + rhs;
        }

        public override int Interpolate(int startValue, int endValue, float time)
        {
            // Mathf.RoundToInt rounds halves to even: 0 to 10 at time 0.25 gives 2.5, which
            // becomes 2.
            return Mathf.RoundToInt(startValue + (endValue - startValue) * time);
        }
    }
}
