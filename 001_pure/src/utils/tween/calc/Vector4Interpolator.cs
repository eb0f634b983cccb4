/*
 * Vector4 addition and linear blending, start + (end - start) * time, with time unclamped, exposed
 * through a shared instance.
 */
using UnityEngine;

namespace pure.utils.tween.calc
{
  public class Vector4Interpolator : Interpolator<Vector4>
  {
    internal static readonly Vector4Interpolator instance = new Vector4Interpolator();

    public override Vector4 Add(Vector4 lhs, Vector4 rhs)
    {
      return lhs + rhs;
    }
    public override Vector4 Interpolate(Vector4 startValue, Vector4 endValue, float time)
    {
      return startValue + (endValue - startValue) * time;
    }
  }
}
