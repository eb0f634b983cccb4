/*
 * Scene-tree action that reports entering a region to BridgeLuaFieldManager. If the task returned
 * by HostTaskManager.Peek is a HostTask_GoRegion for the same region, it also accomplishes and
 * removes that task.
 */
using dl.ai.lua;
using game.ai.machine;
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
    public sealed class SceneAct_PlayerEnterRegion : SceneActBase
    {
        public int region;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            var reg = region.InstanceIdToObject<Region_Dll>();
            // An unresolved region instance id sets FAILURE, which OnUpdate still reports as
            // Running, since only COMPLETE maps to Success.
            if (reg != null)
            {
                BridgeLuaFieldManager.PlayerEnterRegion(reg.id);
                context.status = CompStatus.COMPLETE;

                var tk = HostTaskManager.Peek<HostTask_GoRegion>();
                // A go-region task for a different region is left untouched.
                if (tk != null && tk.regionId == reg.id)
                {
                    tk.Accomplish();
                    HostTaskManager.Remove(tk); ;
                }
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
