/*
 * Lets an NPC look for targets around itself. It queries the scene's area-of-interest index with a
 * square of side twice the sight radius, centred on the host. Candidates are filtered by type,
 * state, chase range and line of sight, then sorted by distance. Each candidate in turn is wrapped
 * in one shared attack message and offered to the child nodes until one succeeds. The caller's
 * input.message is always restored afterwards, and the shared message is cleared.
 */
using game.ai.entity;
using game.ai.personality.core;
using game.ai.personality.message;
using game.manager;
using game.mono.data;
using game.mono.range;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;
using System;
using System.Collections.Generic;
using UnityEngine;
using pure.utils.mathTools;

namespace game.ai.personality.each
{
    public class Personality_IterTargetInSight : PersonalityBase
    {
        static readonly DistanceComprare s_compare = new DistanceComprare();
        /// <summary>
        /// A single static message is reused by every node of this type for every candidate, so it
        /// has to be cleared once each update ends.
        /// </summary>
        static Message_Attack s_task = new Message_Attack();

        /// <summary>
        /// The candidate must share at least one flag with this mask to pass the filter.
        /// </summary>
        public EntityType entityType;
        /// <summary>
        /// The candidate must share at least one flag with this mask; the test only applies to
        /// candidates flagged as Npc.
        /// </summary>
        public NpcType npcType;

        protected override void OnStart(PersonalityInput input, PersonalityOutput output)
        {
            GetContext<DefaultContext>(input).status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(PersonalityInput input, PersonalityOutput output)
        {
            var aoi = SceneCenter.aoi;
            if (aoi == null)
                return BehaviorStatus.Failure;

            using (var array = default(RecycleListVO<IModelEntity>))
            {
                List<IModelEntity> arr = array.list;

                Aux_Npc npc = input.npc;
                // With a sight radius of 10, half is (10,10) and the rect spans 20 by 20, with its
                // corner at the host's 2D position minus 10 on each axis.
                Vector2 half = Vector2.one * npc.sight.radius;
                Rect rect = new Rect
                {
                    position = input.host.position.ToVec2() - half,
                    size = half * 2
                };
                // The square area is only a coarse pre-query; the filter then applies the exact
                // chase range and the sight test to each entity.
                aoi.GetObjectInArea(rect, arr, new aoi_filter(entityType, npcType, input.host));
                if (arr.Count > 1)
                {
                    s_compare.pos = input.host.position;
                    arr.Sort(s_compare);                        //按照距离排序
                }

                // Children see the temporary attack message while they run, so the incoming
                // message is saved here and put back whatever the outcome, including an exception.
                var save = input.message;
                try
                {
                    return iterator_target(arr, input, output) ?
                         BehaviorStatus.Success : BehaviorStatus.Failure;
                }
                finally
                {
                    // Drops the references to the last candidate so the static message does not
                    // keep it alive.
                    s_task.Clear();                        //clear
                    input.message = save;
                }
            }
        }

        //遍历目标
        bool iterator_target(
           IList<IModelEntity> arr,
           PersonalityInput input,
           PersonalityOutput output)
        {
            // The same instance is refilled for each candidate instead of allocating one per
            // target.
            Message_Attack attack = s_task;
            input.message = attack;

            for (int i_target = 0; i_target < arr.Count; i_target++)
            {
                // Only the found entity is filled in; the second party of the message is null.
                attack.Set(arr[i_target], null);
                for (int child_id = 0; child_id < numChildren; child_id++)
                {
                    if (GetChildAt(child_id).Update(input, output) == BehaviorStatus.Success)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Used as a struct and called through the interface, so each query gets its own copy of
        /// the host, its NPC data and the type masks.
        /// </summary>
        struct aoi_filter : IAOIPredicator<IModelEntity>
        {
            readonly Aux_Npc _npc;
            readonly IModelEntity _me;
            readonly NpcType _npcType;
            readonly EntityType _entityType;
            internal aoi_filter(EntityType rt, NpcType nt, IModelEntity me)
            {
                _entityType = rt;
                _npcType = nt;
                _me = me;
                // The host's data is cast directly to Aux_Npc, so building the filter for a host
                // without NPC data throws.
                _npc = (Aux_Npc)me.data;
            }

            bool IAOIPredicator<IModelEntity>.Check(IModelEntity a)
            {
                // The host never targets itself.
                if (a == _me)
                    return false;
                if (a.active == false)
                    return false;                           //死亡不索敌
                // Bitwise test: passes if any flag of the candidate's type is also in the
                // requested mask.
                if ((a.entityType & _entityType) == 0)
                    return false;
                if (a.mode == ActionMode.Dead)
                    return false;
                if (a.mode == ActionMode.HitDown || a.mode == ActionMode.HitDownFly)
                    return false;
                // The NPC-type mask only narrows candidates flagged as Npc; others, such as
                // players, skip this test.
                if ((a.entityType & EntityType.Npc) != 0 && (a.npcType & _npcType) == 0)
                    return false;

                // A host without a Chase range accepts no candidates at all, because control falls
                // through to the final false.
                if (_npc.TryGetRange(NpcRangeUsage.Chase, out Range_Npc range))
                {
                    if (range.InRange(a.position, _me.position))
                    {
                        // Sight is checked last because it is the costliest step; only candidates
                        // already inside the chase range reach it.
                        return _npc.sight.InSight(_me, a, SightWork.CanSee);
                    }
                }
                return false;
            }
        }
    }

}
