/*
 * Checks whether a station record exists for a station id and compares that with compare. The id
 * comes from a station component found by instance id or, if that fails, from the host NPC's extra
 * data. With untilSuccess the step stays Running and OnUpdate checks again until the result
 * matches.
 */
using game.ai.entity;
using game.lua;
using game.mono.data.npc;
using pure.behavior;
using pure.database.tree;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public class SceneCon_HasStation : SceneActBase
    {
        public int station;
        public bool untilSuccess;
        public bool compare;
        public bool debug;
        public bool debugValue;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            if (get_result(input.host))
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            ctx.status = untilSuccess ? CompStatus.RUNING : CompStatus.FAILURE;
        }


        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);

            if (ctx.status == CompStatus.RUNING && get_result(input.host))
            {
                ctx.status = CompStatus.COMPLETE;
            }

            if (ctx.status == CompStatus.COMPLETE)
            {
                return BehaviorStatus.Success;
            }

            // After a miss, the result depends on untilSuccess: Failed without it, Running with
            // it.
            return !untilSuccess ? BehaviorStatus.Failure : BehaviorStatus.Running;
        }

        private bool get_result(IModelEntity en)
        {
            return StationManager.HasStationRecord(get_station_id(en)) == compare;
        }

        private int get_station_id(IModelEntity host)
        {
            // A station of -1 skips the instance lookup and goes straight to the host's NPC data.
            var obj = station != -1 ? GameObjectUtils.InstanceIdToObject<NpcFuncStation_Dll>(station) : null;
            if (!obj)
            {
                var npc = host.data as Aux_Npc;
                if (npc != null)
                {
                    obj = npc.GetExtraData<NpcFuncStation_Dll>();
                }
            }

            if (!obj || obj == null)
            {
                // If neither source gives a station, the step throws instead of using some other
                // id.
                throw new UnityException("no post found at " + station);
            }

            return obj.stationId;
        }
    }
}
