/*
 * Interpolates Euler angles axis by axis the shorter way round the circle, instead of the plain
 * numeric way.
 */
using UnityEngine;

namespace pure.utils.tween.calc
{
    public class EulerInterpolator : Interpolator<Vector3>
    {
        internal static readonly Interpolator<Vector3> instance = new EulerInterpolator();

        public override Vector3 Add(Vector3 lhs, Vector3 rhs)
        {
            return lhs + rhs;
        }

        public override Vector3 Interpolate(Vector3 startValue, Vector3 endValue, float time)
        {
            var x = lerp(startValue.x, endValue.x, time);
            var y = lerp(startValue.y, endValue.y, time);
            var z = lerp(startValue.z, endValue.z, time);
            return new Vector3(x, y, z);
        }

        private static float lerp(float a, float b, float t)
        {
            var v = 0.0f;
            // Example: a=350, b=10 gives b-a=-340, so v=(360-350+10)*t=20t, and t=0.5 yields 360;
            // results may leave 0..360.
            if (b - a < -180)
            {
                v = (360 - a + b) * t;
                return a + v;
            }

            // Example: a=10, b=350 gives v=-20t, so t=0.5 yields 0 rather than 180.
            if (b - a > 180)
            {
                v = -(360 - b + a) * t;
                return a + v;
            }

            return a + (b - a) * t;
        }
    }
}
