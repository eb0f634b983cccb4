/*
 * Linear float blend. Time is not clamped, so values outside 0..1 extrapolate past either
 * endpoint.
 */
namespace pure.utils.tween.calc
{
    public class FloatInterpolator : Interpolator<float>
    {
        internal static readonly FloatInterpolator instance = new FloatInterpolator();

        public override float Add(float lhs, float rhs)
        {
            return lhs + rhs;
        }

        public override float Interpolate(float startValue, float endValue, float time)
        {
            return startValue + (endValue - startValue) * time;
        }
    }
}
