/*
 * Adds and linearly blends Rect values, treating x, y, width and height separately; a shared
 * instance is kept for reuse.
 */
using UnityEngine;

namespace pure.utils.tween.calc
{
  public class RectInterpolator : Interpolator<Rect>
  {
    internal static readonly RectInterpolator instance = new RectInterpolator();

    public override Rect Add(Rect lhs, Rect rhs)
    {
      // Position and size add component-wise.
      return new Rect(lhs.xMin + rhs.xMin, lhs.yMin + rhs.yMin, lhs.width + rhs.width, lhs.height + rhs.height);
    }
    /// <summary>
    /// time is unclamped, so values outside 0..1 extrapolate.
    /// </summary>
    public override Rect Interpolate(Rect startValue, Rect endValue, float time)
    {
      float x = startValue.xMin + (endValue.xMin - startValue.xMin) * time;
      float y = startValue.yMin + (endValue.yMin - startValue.yMin) * time;
      float w = startValue.width + (endValue.width - startValue.width) * time;
      float h = startValue.height + (endValue.height - startValue.height) * time;
      return new Rect(x, y, w, h);
    }
  }
}
