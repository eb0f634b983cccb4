// ************************************************
// filename:    BulletOutput.cs
// create_time: 2022-08-04 11:35:25
// describe:
//
// ************************************************

using game.ai.entity;

namespace game.ai.firefx
{
    /// <summary>
    /// Clone copies only the base fields, since this subclass adds none.
    /// </summary>
    public class BulletOutput : FireFxOutput
    {
        public override FireFxOutput Clone()
        {
            BulletOutput ret = new BulletOutput();
            CopyTo(ret);
            return ret;
        }

        /// <summary>
        /// Publishes to hitInput, as Lua values, the bullet's per-target counts and their total as
        /// computed by TotalHitCount.
        /// </summary>
        protected override void BulletResult(BulletInput input, IModelEntity target)
        {
            hitInput.Set("bulletTargetHit", MapToLua(input.bullet.targetHit));
            hitInput.Set("bulletTotalTargets", TotalHitCount(input.bullet.targetHit));
        }
    }
}
