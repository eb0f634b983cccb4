/*
 * Supplies the timings the punch handler reads through IPunchSetting. DefaultPunch is a single
 * fixed instance that returns 0.165 for every hit kind and for roll, 1 for standing up and 0.5 for
 * bounce. PunchData_Dll returns inspector values with the same defaults, with one hit time for
 * each hit kind.
 */
using System;
using game.ai.entity.handler.punch;
using UnityEngine;

namespace game.mono.data
{
  public class DefaultPunch : IPunchSetting
  {
    /// <summary>
    /// The private constructor makes Default the only instance.
    /// </summary>
    private DefaultPunch(){}

    float IPunchSetting.GetHitTime(PunchHit hit)
    {
      return 0.165f;
    }

    float IPunchSetting.GetRollTime()
    {
      return 0.165f;
    }

    float IPunchSetting.GetStandTime()
    {
      return 1;
    }

    float IPunchSetting.GetBounceTime()
    {
      return 0.5f;
    }

    public static readonly DefaultPunch Default = new DefaultPunch();
	}

  public abstract class PunchData_Dll : MonoBehaviour, IPunchSetting
  {

    public float timeHitFly = 0.165f;

    public float timeHitAir = 0.165f;

    public float timeHitNormal = 0.165f;

    public float timeHitLaydown = 0.165f;

    public float timeRoll = 0.165f;

    /// <summary>
    /// 微弹起动画播放时间
    /// </summary>
    public float timeBounce = .5f;

    /// <summary>
    /// 起身动作播放时间
    /// </summary>
    public float timeStandUp = 1;

    /// <summary>
    /// GetHitTime is public, but the other three members are explicit interface implementations.
    /// They can only be reached through an IPunchSetting reference.
    /// </summary>
    public float GetHitTime(PunchHit hit)
    {
      switch (hit)
      {
        case PunchHit.Fly:
          return timeHitFly;
        case PunchHit.Air:
          return timeHitAir;
        case PunchHit.Normal:
          return timeHitNormal;
        case PunchHit.Laydown:
          return timeHitLaydown;
        default:
          // Any PunchHit other than the four listed kinds throws.
          throw new ArgumentOutOfRangeException(nameof(hit), hit, null);
      }
    }

    float IPunchSetting.GetRollTime()
    {
      return timeRoll;
    }

    float IPunchSetting.GetStandTime()
    {
      return timeStandUp;
    }

    float IPunchSetting.GetBounceTime()
    {
      return timeBounce;
    }
  }
}
