/*
 * Activates the mission with missionId through the Lua bridge when the node starts, then marks
 * itself complete. OnUpdate always reports Success, so the node finishes on its first update.
 */
using XLua;
using game.lua;
using pure.behavior;
using pure.database.tree;
using pure.lua;

namespace game.ai.scenetree
{
    public sealed class SceneAct_ActivateMission : SceneActBase
    {
        public int missionId;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            BridgeCallLua.ActivateMission(missionId);
            var ctx = GetContext<Context>(input);
            ctx.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }

        private class Context : BTContext
        {
        }
    }
}
