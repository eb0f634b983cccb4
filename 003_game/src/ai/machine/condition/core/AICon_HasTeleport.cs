/*
 * Condition true when Teleport_Dll finds a teleport under the entity's position; the found
 * teleport is discarded and non-model entities give false.
 */
using game.ai.entity;
using game.mono.mono;
using pure.stateMachine.machine;

namespace game.ai.machine.condition.core
{
    public class AICon_HasTeleport : CpxCondition
    {
        protected override bool CheckValidate(in TransitionContext ctx)
        {
                var  model  = ctx.entity as IModelEntity;
            if (model == null)
            {
                return false;
            }
            
            return Teleport_Dll.TryGetTeleportUnderPosition( model, out _);
        }
    }
}
