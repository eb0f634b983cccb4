/*
 * Marks its owner as shielded while registered, and sets the shield value on damage from attackers
 * inside its sight area.
 */
using game.ai.auxliliary;
using game.ai.firefx;
using game.lua;
using game.mono.range;

namespace game.ai.entity
{
    public class HitProof_Shield : HitProof
    {
        public HitProof_Shield(IFireFxControl ctrl, SightData sightData):base(ctrl,sightData)
        {
        }

        /// <summary>
        /// Enter registers the proof and turns the shield flag on; Exit turns it off through
        /// on_exit.
        /// </summary>
        public HitProof_Shield Enter()
        {
            self.hitProofCollection.Add(this);
            BridgeSkillUtils.SetShieldOn(self.id, true);
            return this;
        }

        public override void OnHit(HitPhase phase, ref HitContext ctx)
        {
            if (phase != HitPhase.OnDamage)
                return;

            if (!in_sight(ctx.attacker))
                return;

            // damageCalc is copied, changed and assigned back as a whole.
            var value = ctx.output.damageCalc;
            value.shield = 1;
            ctx.output.damageCalc = value;
            hitCount++;
        }

        protected override void on_exit()
        {
            BridgeSkillUtils.SetShieldOn(self.id, false);
        }
    }
}
