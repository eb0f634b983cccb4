/*
 * Picks the next focus target for self. It collects entities inside a square around self that pass
 * aoi_filter and sets the nearest one not already in the focus list as HostFocus. When every
 * candidate is already in the focus list, that list is cleared first, so repeated calls cycle
 * through nearby targets and then start over.
 */
using game.ai.client;
using game.ai.machine.vo;
using game.manager;
using game.mono.data;
using game.mono.mono;
using game.mono.range;
using game.physic;
using pure.database;
using pure.stateMachine;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.entity
{
    public struct FocusTargetSwitcher
    {
        public IModelEntity self;

        public bool usePlaceSetting;

        public EntityType entityType;

        public Relation relation;

        /// <summary>
        /// Accepts an entity only if it is not self, not disposed, not in action modes 11 to 13,
        /// matches the entity type mask, matches the NPC type when it is an NPC, has a matching
        /// relation to self, and is in sight.
        /// </summary>
        private struct aoi_filter : IAOIPredicator<IModelEntity>
        {
            internal IModelEntity me;
            internal SightData sight;
            internal Relation relation;
            internal EntityType entityType;
            internal NpcType npcType;

            bool IAOIPredicator<IModelEntity>.Check(IModelEntity m)
            {
                if (m == me)
                {
                    return false;
                }

                if (m.isDisposed)
                {
                    return false;
                }

                var mode = m.mode;
                if (mode >= (ActionMode)11 && mode <= (ActionMode)13)
                {
                    return false;
                }

                if ((m.entityType & entityType) == 0)
                {
                    return false;
                }

                if ((m.entityType & EntityType.Npc) != 0 && (m.npcType & npcType) == 0)
                {
                    return false;
                }

                if ((me.GetRelationTo(m) & relation) == 0)
                {
                    return false;
                }

                return sight.InSight(me, m, SightWork.CanSee);
            }
        }

        /// <summary>
        /// Uses the scene's switch-focus range as the radius when usePlaceSetting is set and an
        /// auto setting exists; otherwise uses a radius of 8.
        /// </summary>
        private SightData get_sight()
        {
            if (usePlaceSetting)
            {
                var autoSetting = SceneCenter.autoSetting;

                if (autoSetting)
                {
                    return new SightData(
                    SightShape.Round, autoSetting.switchFocusRange,
                    60, 1, default);
                }

            }

            return new SightData(
                SightShape.Round, 8f,
                60, 1, default);
        }


        public void Execute()
        {
            if (self == null)
            {
                return;
            }
            var sight = get_sight();
            var hash = SceneCenter.aoi;
            if (hash == null)
            {
                return;
            }

            var pos = self.position;
            using (var holder = new RecycleListVO<IModelEntity>())
            {
                var list = holder.list;
                // Square centered on self with side twice the radius; for example, radius 8 at
                // point p gives a corner at p - (8, 8) and a size of (16, 16). The filter then
                // applies the sight shape.
                hash.GetObjectInArea(new Rect
                {
                    position = pos.ToVec2() - Vector2.one * sight.radius,
                    size = Vector2.one * sight.radius * 2
                }, list, new aoi_filter
                {
                    me = self,
                    entityType = entityType,
                    sight = sight,
                    npcType = NpcType.Npc,
                    relation = relation
                });

                if (list.Count == 0)
                {
                    return;
                }

                var fl = self.targets.GetFocusList(entityType);
                var all = true;
                foreach (var m in list)
                {
                    if (!fl.entities.Contains(m))
                    {
                        all = false;
                    }
                }
                // Every candidate has been visited, so the cycle restarts from the full candidate
                // list.
                if (all)
                {
                    fl.entities.Clear();
                }
                IModelEntity min = null;
                float minDis = float.PositiveInfinity;
                foreach (var m in list)
                {
                    if (!fl.entities.Contains(m))
                    {
                        // Compares squared distances, which keeps the same order as real distances
                        // without a square root; on a tie the entity found first is kept.
                        var dis = (m.position - self.position).sqrMagnitude;
                        if (dis < minDis)
                        {
                            min = m;
                            minDis = dis;
                        }
                    }
                }

                if (min == null)
                {
                    return;
                }

                self.targets.Set(TargetType.HostFocus, min);
            }
        }
    }
}
