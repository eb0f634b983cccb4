/*
 * Timing values for punch reactions: a hit time for each PunchHit kind, plus roll, stand and
 * bounce times.
 */
namespace game.ai.entity.handler.punch
{
    public interface IPunchSetting
    {
        float GetHitTime(PunchHit hit);

        float GetRollTime();

        float GetStandTime();

        float GetBounceTime();
    }
}
