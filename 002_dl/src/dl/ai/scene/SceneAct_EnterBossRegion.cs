/*
 * Scene-tree action that, on start, resolves the npc instance id to its NpcPrefab_Dll and reports
 * that object's id to BridgeLuaFieldManager.EnterBoss, then completes. OnUpdate reports Success
 * once the context is COMPLETE and Running otherwise.
 */
using dl.ai.lua;
using game.ai.entity;
using game.ai.machine;
using game.ai.scenetree;
using game.lua;
using game.manager;
using game.mono;
using game.mono.data.npc;
using pure;
using pure.utils.memory;
using pure.database.tree;
using UnityEngine;
using XLua;

using pure.behavior;

namespace dl.ai.scene
{
    public sealed class SceneAct_EnterBossRegion : SceneActBase
    {
        public int npc;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            BridgeLuaFieldManager.EnterBoss(npc.InstanceIdToObject<NpcPrefab_Dll>().id);
            context.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            // OnStart always sets COMPLETE, so the first update already returns Success.
            return context.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;

        }
    }
}
