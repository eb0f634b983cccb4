/*
 * Makes this entity the follow target by writing SceneCenter.followTarget, then succeeds at once.
 * The field is a single shared value, so the last entity to run this node is the one followed.
 */
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_InitCameraFollow : CpxAction {
        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            SceneCenter.followTarget = input.GetEntity<IModelEntity>();
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => BehaviorStatus.Success;
    }
}
