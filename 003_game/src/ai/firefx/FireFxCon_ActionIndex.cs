/*
 * Condition node that succeeds only when output.actionIndex equals the configured index, and it
 * decides this once at start. A mismatch returns Failure on every update, because the status is
 * not evaluated again.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;

namespace game.ai.firefx
{
    public sealed class FireFxCon_ActionIndex : FirefxAction
    {
        public int index;
        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = output.actionIndex == index ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            return ctx.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
        }
    }
}
