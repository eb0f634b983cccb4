/*
 * Vector3 addition and linear blending, start + (end - start) * time, with time unclamped, exposed
 * through a shared instance.
 */
using UnityEngine;

namespace pure.utils.tween.calc
{
  public class Vector3Interpolator : Interpolator<Vector3>
  {
    internal static readonly Vector3Interpolator instance = new Vector3Interpolator();

    public override Vector3 Add(Vector3 lhs, Vector3 rhs)
    {
      return lhs + rhs;
    }
    public override Vector3 Interpolate(Vector3 startValue, Vector3 endValue, float time)
    {
      return startValue + (endValue - startValue) * time;
    }
  }
}
