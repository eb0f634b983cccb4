/*
 * Attaches a fog explorer auxiliary with the configured radius to the entity and succeeds
 * immediately. Each run attaches a new instance.
 */
using game.ai.auxliliary;
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_InitFogExplorer : CpxAction {
        public float radius;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;
            var entity = input.GetEntity<IModelEntity>();
            entity.Attach(new Aux_FogExplorer(radius));
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => BehaviorStatus.Success;
    }
}
