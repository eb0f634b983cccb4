/*
 * Scene-tree action that calls BridgeLuaFieldManager.ExitSecure once on start and marks its
 * context COMPLETE. OnUpdate then returns Success, and Running for any other status.
 */
using dl.ai.lua;
using game.ai.scenetree;
using pure;
using pure.database.tree;

using pure.behavior;

namespace dl.ai.scene
{
    public sealed class SceneAct_ExitSecure : SceneActBase
    {
        public int region;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            BridgeLuaFieldManager.ExitSecure();
            context.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            return context.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;

        }
    }
}
