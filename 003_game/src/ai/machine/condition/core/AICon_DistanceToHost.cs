/*
 * Condition comparing the entity's distance to SceneCenter.followTarget with a fixed distance;
 * without an entity or follow target it is false.
 */
using game.ai.entity;
using game.manager;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.utils.enumeration;
using pure.utils.mathTools;

namespace game.ai.machine.condition.core
{
    public class AICon_DistanceToHost : CpxCondition
    {
        public ValueCompareType compare;
        public float            distance;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var    entity = ctx.entity as IModelEntity;
            if (entity == null)
            {
                return false;
            }

            var    to   = SceneCenter.followTarget;
            if (to == null)
            {
                return false;
            }

            // Compares squared lengths to skip the square root: distance 5 gives 25, and an offset
            // of (3,4,0) also gives 25. A negative distance squares to the same value as its
            // positive.
            var    x    = (to.position - entity.position).sqrMagnitude;
            var    y    = distance * distance;
            return x.Compare(y, compare);
        }
    }
}
