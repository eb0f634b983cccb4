/*
 * Tree action that sets the host's interactive and visible flags from its two fields in one step
 * and then always succeeds.
 */
using pure.behavior;
using pure.database.tree;

namespace game.ai.firefx
{
    public sealed class FireFxAct_NpcSetInsteractive : FirefxAction
    {
        public bool interactive;
        public bool visible;

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            input.host.interactive = interactive;
            input.host.visible = visible;
            var context = GetContext<DefaultContext>(input);
            context.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
