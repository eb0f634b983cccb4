/*
 * Scene-tree action that resolves the region instance id to its Region_Dll and reports its id to
 * BridgeLuaFieldManager.PlayerExitRegion. It then marks the context COMPLETE, so updates return
 * Success.
 */
using dl.ai.lua;
using game.ai.scenetree;
using game.lua;
using game.manager;
using game.mono;
using game.mono.mono;
using pure;
using pure.utils.memory;
using pure.database.tree;
using UnityEngine;
using XLua;

using pure.behavior;

namespace dl.ai.scene
{
    public sealed class SceneAct_PlayerExitRegion : SceneActBase
    {
        public int region;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            var reg = region.InstanceIdToObject<Region_Dll>();

            // If the instance id resolves to nothing, no call is made and the status becomes
            // FAILURE, which OnUpdate reports as Running.
            if (reg != null)
            {
                BridgeLuaFieldManager.PlayerExitRegion(reg.id);
                context.status = CompStatus.COMPLETE;
            }
            else
                context.status = CompStatus.FAILURE;

        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            return context.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;

        }
    }
}
