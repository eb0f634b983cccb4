/*
 * Succeeds when the hero id from BridgeCallEntity equals heroId, and fails otherwise.
 */
using game.lua;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneCon_Hero : SceneActBase
    {
        public int heroId;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            // The check runs only at start. OnUpdate returns the stored outcome, so a hero change
            // during the step has no effect.
            context.status = BridgeCallEntity.heroId == heroId ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            return context.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
        }
    }
}
