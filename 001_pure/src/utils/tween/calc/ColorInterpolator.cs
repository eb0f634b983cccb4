/*
 * Blends and sums Unity colours channel by channel, and the factory registers a shared instance
 * for Color.
 */
using UnityEngine;

namespace pure.utils.tween.calc
{
    public class ColorInterpolator : Interpolator<Color>
    {
        internal static readonly ColorInterpolator instance = new ColorInterpolator();

        public override Color Add(Color lhs, Color rhs)
        {
            return lhs + rhs;
        }

        public override Color Interpolate(Color startValue, Color endValue, float time)
        {
            // Color.Lerp clamps time to 0..1, so overshooting eases stop at the end colour.
            return Color.Lerp(startValue, endValue, time);
        }
    }
}
