/*
 * Activates a station through the Lua bridge. It uses the station id of a NpcFuncStation_Dll found
 * by instance id or, when that fails, the one attached to the host's NPC data.
 */
using System;
using game.ai.entity;
using game.lua;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_StationActivate : SceneActBase
    {
        public int station;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            BridgeCallLua.ActivateStation(get_station_id(input.host));
            ctx.status = CompStatus.COMPLETE;
        }

        private int get_station_id(IModelEntity host)
        {
            // A station of -1 skips the instance lookup and goes straight to the host's NPC extra
            // data.
            var no = station != -1 ? station.InstanceIdToObject<game.mono.data.npc.NpcFuncStation_Dll>() : null;
            if (!no) {
                var npc = host.data as Aux_Npc;
                if (npc != null) {
                    no = npc.GetExtraData<game.mono.data.npc.NpcFuncStation_Dll>();
                }
            }
            // Throws when neither source gives a station, so ActivateStation is never called
            // without a resolved id.
            if (!no || no == null) {
                throw new Exception("no post found at " + station);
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
