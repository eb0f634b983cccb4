/*
 * Condition checking whether the entity's action collection has an entry for mode in the Normal
 * phase; compare defaults to true, so by default it tests presence.
 */
using game.ai.entity;
using game.mono.data;
using pure.database.kv;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.npc
{
    public class AICon_HasActionTree : CpxCondition
    {
        public ActionType mode;
        public bool       compare = true;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var    model = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }

            return model.actionCollection.TryGet(mode, ActionPhase.Normal, out _) == compare;
        }
    }
}
