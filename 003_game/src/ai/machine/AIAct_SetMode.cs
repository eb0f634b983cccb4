/*
 * Sets the model's action mode to the configured value and succeeds at once, in both OnStart and
 * OnUpdate.
 */
using game.ai.entity;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_SetMode : CpxAction
    {
        public ActionMode mode;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;
            var model = input.GetEntity<IModelEntity>();
            model.mode = mode;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
