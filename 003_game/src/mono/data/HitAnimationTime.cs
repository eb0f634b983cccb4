/*
 * Serializable set of four hit-animation times (begin, mid, end, back). Default holds 0.1, 0.1,
 * 0.3 and 0.5.
 */
using System;

namespace game.mono.data
{

  [Serializable]
  public struct HitAnimationTime
  {
    public float begin;
    public float mid;
    public float end;
    public float back;

    public HitAnimationTime(float s, float m, float e, float b)
    {
      begin = s;
      mid = m;
      end = e;
      back = b;
    }

    public static readonly HitAnimationTime Default = new HitAnimationTime(0.1f, 0.1f, 0.3f, 0.5f);
  }
}
