/*
 * Clears the entity's target of the configured type by setting that slot to null, then succeeds
 * immediately; other target slots are left unchanged.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_RemoveTarget : CpxAction {
        public TargetType targetType;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var entity = input.GetEntity<IModelEntity>();
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;
            entity.targets.Set(targetType, null);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => BehaviorStatus.Success;
    }
}
