/*
 * Condition reporting whether the entity's operations hold a Fire entry whose slot is currently
 * active, matched against compare; non-model entities give false.
 */
using game.ai.entity;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.host
{
    public class AICon_IsIOFire : CpxCondition
    {
        public bool      compare;

        protected override bool CheckValidate(in TransitionContext ctx)
        {
            var model = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }

            var oc = model.operation;
            bool isFiring = oc.TryGet(OperationCode.Fire, out var oa) && oc.GetSlotActive(oa.slot);
            return compare == isFiring;
        }
    }
}
