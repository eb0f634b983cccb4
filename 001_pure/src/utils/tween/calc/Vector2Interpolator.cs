/*
 * Adds Vector2 values and blends them as start + (end - start) * time, with time unclamped; a
 * shared instance is kept for reuse.
 */
using UnityEngine;

namespace pure.utils.tween.calc
{
  public class Vector2Interpolator : Interpolator<Vector2>
  {
    internal static readonly Vector2Interpolator instance = new Vector2Interpolator();

    public override Vector2 Add(Vector2 lhs, Vector2 rhs)
    {
      return lhs + rhs;
    }
    public override Vector2 Interpolate(Vector2 startValue, Vector2 endValue, float time)
    {
      return startValue + (endValue - startValue) * time;
    }
  }
}
