/*
 * Scene-tree action that calls BridgeLuaFieldManager.EnterSecure once on start and marks its
 * context COMPLETE, so every following update returns Success.
 */
using dl.ai.lua;
using game.ai.scenetree;
using pure;
using pure.database.tree;

using pure.behavior;

namespace dl.ai.scene
{
    public sealed class SceneAct_EnterSecure : SceneActBase
    {
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            BridgeLuaFieldManager.EnterSecure();
            context.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            // Any status other than COMPLETE is reported as Running.
            return context.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;

        }
    }
}
