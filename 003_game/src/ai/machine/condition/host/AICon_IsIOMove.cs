/*
 * Condition reporting whether the entity has a Move operation whose io flags share any bit with
 * action, matched against compare; an action with two flags matches input carrying either one.
 */
using game.ai.entity;
using pure.database.kv;
using pure.stateMachine.machine;
using pure.utils.input;

namespace game.ai.machine.condition.host
{
    public class AICon_IsIOMove : CpxCondition
    {
        public IOAction action;
        public bool      compare;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var model = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }
            bool isMoving = model.operation.TryGet(OperationCode.Move, out var ov) && (ov.io & action) != 0;
            return compare == isMoving;
        }
    }
}
