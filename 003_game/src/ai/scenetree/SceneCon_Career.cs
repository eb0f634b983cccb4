/*
 * Succeeds when the career id from BridgeCallEntity equals careerId, and fails otherwise.
 */
using game.lua;
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneCon_Career : SceneActBase
    {
        public int careerId;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            // The value is read through the bridge at start only, so a later change does not alter
            // this step's result.
            context.status = BridgeCallEntity.careerId == careerId ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            return context.status != CompStatus.COMPLETE ? BehaviorStatus.Failure : BehaviorStatus.Success;
        }
    }
}
