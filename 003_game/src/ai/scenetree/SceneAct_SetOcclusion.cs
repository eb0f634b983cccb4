/*
 * Sets the occlusion flag on the host's main shader entry and succeeds at once; nothing in this
 * action restores the old value afterwards.
 */
using pure.behavior;
using pure.database.tree;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SetOcclusion : SceneActBase
    {
        public bool value;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            input.host.shaderCollection.main.occlusion = value;
            ctx.status = CompStatus.COMPLETE;
        }

        protected override pure.behavior.BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return pure.behavior.BehaviorStatus.Success;
        }
    }
}
