/*
 * Per-object movement settings: base speed, weight, collide level, orientation interpolation and
 * animator sync. It also holds RVO data, a list of per-mode speed entries and hit timing that
 * starts at HitAnimationTime.Default.
 */
using System;
using game.physic;
using UnityEngine;

namespace game.mono.data
{

  [Serializable]
  public struct SpeedData
  {
    public ActionMode mode;
    public float speed;
    public int speedMode;
    public float weight;

    /// <summary>
    /// All parameters are optional, but new SpeedData() and default array elements skip this
    /// constructor, so their weight is 0, not 1.
    /// </summary>
    public SpeedData(ActionMode m = ActionMode.Idle, float s = 0, int sm = 0, float w = 1)
    {
      mode = m;
      speed = s;
      speedMode = sm;
      weight = w;
    }
  }

  public abstract class PhysicData_Dll : MonoBehaviour
  {

    public float speed = 8;

    public int weight = 10;

    public int collideLevel = 10;

    public float orientInterpolate;

    public bool syncAnimator;

    public RvoData rvoData = new RvoData();
    public SpeedData[] speedData = new SpeedData[0];
    public HitAnimationTime hitTime = HitAnimationTime.Default;

  }
}
