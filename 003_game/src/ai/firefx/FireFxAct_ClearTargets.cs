/*
 * Tree action that empties the run's target list when it starts and always succeeds, so later
 * nodes begin with no collected targets.
 */
using pure.behavior;
using pure.database.tree;

namespace game.ai.firefx
{
    public sealed class FireFxAct_ClearTargets : FirefxAction
    {
        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            context.status = CompStatus.COMPLETE;
            input.targets.Clear();
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
