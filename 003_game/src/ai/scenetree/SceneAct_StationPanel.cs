/*
 * Shows a Lua-side panel for a station. The panel's Lua table is looked up by name through
 * LuaManager, and its show function is called with the station id, which is found the same way as
 * for station activation.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using pure.utils.memory;
using UnityEngine;
using XLua;

namespace game.ai.scenetree
{
    public sealed class SceneAct_StationPanel : SceneActBase
    {
        public int station;
        public string panel;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            LuaTable lua;
            LuaManager.TryGet(panel, out lua);
            if (lua == null) {
                throw new UnityException("no lua panel found: " + panel);
            }
            // show receives only the station id, and the action succeeds as soon as the call
            // returns.
            lua.Get<LuaFunction>("show").Action(get_station_id(input.host));
            ctx.status = CompStatus.COMPLETE;
        }

        private int get_station_id(IModelEntity host)
        {
            // A station of -1 means the host's NPC extra data is used instead of a scene object.
            var no = station != -1 ? station.InstanceIdToObject<game.mono.data.npc.NpcFuncStation_Dll>() : null;
            if (!no) {
                var npc = host.data as Aux_Npc;
                if (npc != null) {
                    no = npc.GetExtraData<game.mono.data.npc.NpcFuncStation_Dll>();
                }
            }
            // Throws a UnityException when no station can be found, so show is never called in
            // that case.
            if (!no || no == null) {
                throw new UnityException("no post found at " + station);
            }
            return no.stationId;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }

}
