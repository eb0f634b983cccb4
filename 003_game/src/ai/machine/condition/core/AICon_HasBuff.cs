/*
 * Condition checking whether any bit of mode is set in the entity's buff flags, matched against
 * compare; if mode holds two flags, either one counts.
 */
using game.ai.entity;
using game.mono.data;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.core
{
    public class AICon_HasBuff : CpxCondition
    {
        public BuffControlMode mode;
        public bool            compare;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var    model = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }

            var    bm    = model.buffMode;
            var    hasBuff = (bm & mode) != 0;
            return compare == hasBuff;
        }
    }
}
