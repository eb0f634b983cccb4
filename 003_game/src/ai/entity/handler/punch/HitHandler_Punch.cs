/*
 * Uses punch timings instead of the base stun time: a grounded hit takes the normal hit time times
 * stun, and a Fly hit adds roll and stand time to the fly hit time times stunFly. It also sets
 * onAir while doing so.
 */
namespace game.ai.entity.handler.punch
{
    public class HitHandler_Punch : HitHandler_Baisc
    {
        public HitHandler_Punch(HitInfo info) : base(info)
        {
        }

        protected override float GetStunTime()
        {
            var punch = _self.physic.punch;
            onAir = (_info.source & HitSource.Fly) != 0;
            if (!onAir) return punch.GetHitTime(PunchHit.Normal) * _info.stun;
            return punch.GetHitTime(PunchHit.Fly) * _info.stunFly + punch.GetRollTime() + punch.GetStandTime();
        }
    }
}
