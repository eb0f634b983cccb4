/*
 * Condition true when the entity's next attack exists and is ready, matched against compare; with
 * compare false it holds when there is no next attack or it is not ready.
 */
using game.ai.entity;
using game.ai.machine.vo;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.core
{
    public class AICon_HasAttackVO : CpxCondition
    {
        public bool compare;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var    ai = ctx.entity as IModelEntity;
            if (ai == null)
            {
                return false;
            }

            AttackVO vo = ai.attackCollection.next;
            return ((vo != null && vo.ready) == compare);
        }
    }
}
