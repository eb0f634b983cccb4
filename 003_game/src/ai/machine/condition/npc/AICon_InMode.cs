/*
 * Condition comparing the entity's current action mode with mode and matching the result against
 * compare; non-model entities always give false.
 */
using game.ai.entity;
using game.mono.data;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.npc
{
    public class AICon_InMode : CpxCondition
    {
        public ActionMode mode;
        public bool       compare;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var    model = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
                
            }

            return (model.mode == mode) == compare;
        }
    }
}
