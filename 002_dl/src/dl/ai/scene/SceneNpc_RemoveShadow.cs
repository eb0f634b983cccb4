/*
 * Strips every CircleShadowRenderer attachment from the host entity when the node starts and marks
 * the node Done, so every update reports Success.
 */
using pure.behavior;
using pure.database.tree;

namespace dl.ai.scene
{
    using pure.stateMachine;
    using game.ai.scenetree;
    using game.ai.entity;
    using dl.ai.entity;

    public sealed class SceneNpc_RemoveShadow : SceneActBase
    {
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            input.host.DetachAll<CircleShadowRenderer>();
            var context = GetContext<DefaultContext>(input);
            context.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
