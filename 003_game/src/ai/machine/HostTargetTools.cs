/*
 * Chooses and validates the entity the host focuses on. FindFocus collects candidates in a square
 * around the entity from the scene's area-of-interest index, filters them through aio_filter and
 * returns the nearest one; the shorter overloads fill in default types and a default relation.
 * IsValidFocus and RemoveIfBad keep a held focus only while it stays an active enemy within the
 * focus range.
 */
using game.ai.entity;
using game.ai.machine;
using game.manager;
using game.ai.auxliliary;
using game.physic;
using game.mono.data;
using pure.stateMachine;
using UnityEngine;
using game.mono.range;
using pure.utils.memory;
using pure.utils.mathTools;

namespace game.ai.machine
{
    public static class HostTargetTools
    {
        /// <summary>
        /// Rejects a candidate at the first failed test, so the sight check, done last, runs only
        /// for entities that pass all the other tests.
        /// </summary>
        private struct aio_filter : IAOIPredicator<IModelEntity>
        {
            internal IModelEntity me;
            internal SightData sight;
            internal EntityType entityType;
            internal NpcType npcType;
            internal Relation relation;
            public bool Check(IModelEntity e)
            {
                if (e == null || e == me)
                {
                    return false;
                }

                if (!e.active)
                {
                    return false;
                }

                if ((e.entityType & this.entityType) == 0)
                {
                    return false;
                }

                if (!e.focusable)
                {
                    return false;
                }

                // The NPC subtype test applies only to NPCs; other entity types skip it.
                if ((e.entityType & EntityType.Npc) != 0 && (e.npcType & this.npcType) == 0)
                {
                    return false;
                }

                var mode = e.mode;
                // Entities in fight talk, idle talk or a plot are never chosen.
                if (mode == ActionMode.FightTalk
                    || mode == ActionMode.IdleTalk
                    || mode == ActionMode.Plot)
                {
                    return false;
                }

                // Relation is tested as a bit mask, so a mask with several bits accepts a relation
                // that shares any of them.
                if ((me.GetRelationTo(e) & this.relation) == 0)
                {
                    return false;
                }

                return sight.InSight(me, e, SightWork.CanSee);
            }
        }

        public static IModelEntity FindFocus(IModelEntity self, Relation relation, EntityType entityType, NpcType npctype)
        {
            var aio = SceneCenter.aoi;
            if (aio == null)
            {
                return null;
            }

            var mode = self.mode;
            
            // The searching entity picks no focus while it is talking or in these selected modes.
            if (mode == ActionMode.IdleTalk
                || mode == ActionMode.IdleTalkSelected ||
                mode == ActionMode.FightTalk || mode == ActionMode.ExecuteSelected)
            {
                return null;
            }

            Aux_Sense sense = self.GetAttach<Aux_Sense>();
            if (sense == null)
            {
                return null;
            }

            // The candidate list comes from a pool and is handed back when the using block ends;
            // only the chosen entity is returned.
            using (var recycle = default(RecycleListVO<IModelEntity>))
            {
                var entities = recycle.list;
                // The query area is a square with sides twice the sense range, centred on the
                // entity. For example, range 5 at planar position (10, 20) gives a rectangle
                // starting at (5, 15) with size (10, 10).
                Rect area = new Rect();
                var pw = Vector2.one * sense.range;
                area.position = self.position.ToVec2() - pw;
                area.size = pw * 2;

                Vector3 oriPos = self.position;

                aio_filter flt = new aio_filter
                {
                    sight = sense.sight,
                    me = self,
                    entityType = entityType,
                    npcType = npctype,
                    relation = relation
                };
                
                aio.GetObjectInArea(in area, entities, flt);
                //get closest 

                float dis = float.PositiveInfinity;
                IModelEntity idm = null;
                // Keeps the candidate with the smallest squared distance; a tie keeps the earlier
                // entry, and an empty list returns null.
                for (int i = 0; i < entities.Count; i++)
                {
                    var en = entities[i];
                    var c = (oriPos - en.position).sqrMagnitude;
                    if (c < dis)
                    {
                        dis = c;
                        idm = en;
                    }
                }

                return idm;
            }
        }

        public static IModelEntity FindFocus(IModelEntity self, Relation relation, EntityType entityType)
        {
            return FindFocus(self, relation, entityType, NpcType.Npc);
        }

        public static IModelEntity FindFocus(IModelEntity self, Relation relation)
        {
            return FindFocus(self, relation, EntityType.Player | EntityType.Npc, NpcType.Npc);
        }

        public static IModelEntity FindFocus(IModelEntity self)
        {
            return FindFocus(self, Relation.Enemy);
        }

        /// <summary>
        /// The relation must be exactly Enemy. The distance must be strictly less than the scene
        /// setting's maxFocusRange, or less than 8 when no setting exists.
        /// </summary>
        public static bool IsValidFocus(IModelEntity self, IModelEntity target)
        {
            if (target == null || !target.active)
            {
                return false;
            }

            if (self.GetRelationTo(target) != Relation.Enemy)
            {
                return false;
            }

            var dis = self.DistanceTo(target);
            var set = SceneCenter.autoSetting;
            var maxFocusRange = set ? set.maxFocusRange : 8f;
            
            if (dis >= maxFocusRange)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the host focus target when one is set but no longer valid; an empty focus is left
        /// alone.
        /// </summary>
        public static void RemoveIfBad(IModelEntity self)
        {
            var target = self.targets.Get(TargetType.HostFocus);
            if (target != null && !IsValidFocus(self, target))
            {
                self.targets.Set(TargetType.HostFocus, null);
            }
        }
    }
}
