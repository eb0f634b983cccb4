/*
 * Condition testing whether the current target lies within the NPC's chase range, matched against
 * compare.
 */
using game.ai.entity;
using game.mono.range;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.npc
{
    public class AICon_InChaseArea : CpxCondition
    {
        public bool compare;
        protected override bool CheckValidate(in TransitionContext ctx)
        {
            return in_range(ctx.entity as IModelEntity) == compare;
        }
        
        /// <summary>
        /// A non-model entity, non-NPC data, no chase range or no current target all count as out
        /// of range. The range is measured from the NPC's birth point, not its current position.
        /// </summary>
        private static bool in_range(IModelEntity model)
        {
            if (model == null)
            {
                return false;
            }

            if (!(model.data is Aux_Npc data))
            {
                return false;
            }
            if (!data.TryGetRange(NpcRangeUsage.Chase, out Range_Npc range))
            {
                return false;
            }
            var target = model.targets.Get(TargetType.Current);
            if (target == null)
            {
                return false;
            }
            return range.InRange(target.position, data.birthPoint);
        }
    }
}
