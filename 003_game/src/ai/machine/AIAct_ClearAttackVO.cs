/*
 * Empties the entity's queued attack collection on start and succeeds, and every update also
 * returns success, so the node completes in one step. It works on the same attackCollection that
 * AIAct_HasAttackVO reads.
 */
using game.ai.entity;
using game.ai.machine;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_ClearAttackVO : CpxAction {
        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;
            var entity = input.GetEntity<IModelEntity>();
            entity.attackCollection.Clear();
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) =>
            BehaviorStatus.Success;
    }
}
