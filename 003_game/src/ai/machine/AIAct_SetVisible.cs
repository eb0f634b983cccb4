/*
 * Writes the configured visible flag onto the character at start and succeeds on the first update.
 */
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using game.ai.entity;

namespace game.ai.machine
{
    public class AIAct_SetVisible : CpxAction
    {
        public bool visible;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var ctx = GetContext<RpxZero>(input);

            // Applied once and kept after the action ends; nothing here restores the earlier
            // value.
            model.visible = visible;
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
