/*
 * Transition condition comparing the straight-line distance from the entity to one of its targets
 * with a fixed value; a missing entity or target makes it false.
 */
using System;
using game.ai.entity;
using pure.database.kv;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.utils.enumeration;
using pure.utils.mathTools;

namespace game.ai.machine.condition.core
{
    public class AICon_DistanceCheck : CpxCondition
    {
        public TargetType      target;
        public ValueCompareType compare;
        public float            distance;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var    entity = ctx.entity as IModelEntity;
            if (entity == null)
            {
                return false;
            }
            
            var    to   = entity.targets.Get(target);
            if (to == null)
            {
                return false;
            }

            // Uses the real magnitude, so Equal and NotEqual are exact float comparisons with no
            // tolerance.
            var    x    = (to.position - entity.position).magnitude;
            switch (this.compare)
            {
                case ValueCompareType.Less:
                    return x < distance;
                case ValueCompareType.LessEqual:
                    return x <= distance;
                case ValueCompareType.Equal:
                    return x.Equals(distance);
                case ValueCompareType.GreatEqual:
                    return x >= distance;
                case ValueCompareType.Great:
                    return x > distance;
                case ValueCompareType.NotEqual:
                    return !x.Equals(distance);
                // Any compare value outside the six handled cases throws
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
