/*
 * Blocks hits from enemies inside its sight area: before the hit lands, it counts the block and
 * removes its owner from the hit.
 */
using game.ai.auxliliary;
using game.ai.firefx;
using game.mono.range;
using pure.behavior;
using pure.stateMachine;

namespace game.ai.entity
{
    public class HitProof_Protect : HitProof
    {
        public HitProof_Protect(IFireFxControl ctrl, SightData sightData):base(ctrl,sightData)
        {
        }

        public override void OnHit(HitPhase phase, ref HitContext ctx)
        {
            if (phase != HitPhase.OnBeforeHit)
                return;

            // Relation is treated as flags, and only the Enemy bit matters here.
            if ((ctx.relation & Relation.Enemy) == 0)
                return;
            if (!in_sight(ctx.attacker))
                return;
            
            hitCount++;
            ctx.Remove(self);
        }
    }
}
