/*
 * Condition true when the followed entity's current target is this entity, matched against
 * compare.
 */
using game.ai.entity;
using game.manager;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.core
{
    public class AICon_Selected : CpxCondition
    {
        public bool compare;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var    model  = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }
            // If the follow target is missing or not a model entity, the null-conditional yields
            // null, which never equals the id, so the entity counts as unselected.
            bool isSelected = (SceneCenter.followTarget as IModelEntity)?.targets.GetSlot(TargetType.Current) == model.id;
            return compare == isSelected;
        }
    }
}
