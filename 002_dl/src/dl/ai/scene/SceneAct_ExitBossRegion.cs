/*
 * Scene-tree action mirroring the boss-region entry. On start it resolves the npc instance id to
 * its NpcPrefab_Dll, passes that object's id to BridgeLuaFieldManager.ExitBoss and marks the
 * context COMPLETE, so updates then return Success.
 */
using dl.ai.lua;
using game.ai.scenetree;
using game.lua;
using game.mono.data.npc;
using pure;
using pure.utils.memory;
using pure.database.tree;

using pure.behavior;

namespace dl.ai.scene
{
    public sealed class SceneAct_ExitBossRegion : SceneActBase
    {
        public int npc;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            BridgeLuaFieldManager.ExitBoss(npc.InstanceIdToObject<NpcPrefab_Dll>().id);
            context.status = CompStatus.COMPLETE;
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<DefaultContext>(input);
            return context.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;

        }
    }
}
