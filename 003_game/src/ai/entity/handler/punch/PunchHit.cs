/*
 * Kinds of punch hit passed to IPunchSetting.GetHitTime, with Normal at zero.
 */
using game;

namespace game.ai.entity.handler.punch
{
    public enum PunchHit
    {
        Normal = 0,

        Fly,

        Air,
        
        Laydown

    }
}
