/*
 * Once per interval, finds entities in sight of this NPC and makes each one that passes the
 * filters take this NPC as its current target. SetEntity must run before Tick, which reads the
 * entity's aoi, id and relations.
 */
using game.ai.entity;
using game.mono.range;
using pure.stateMachine;
using pure.ticker;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.data.npc
{
    public abstract class NpcTaunt_Dll : MonoBehaviour, IAuxInternalTick
    {
        public EntityType entityType = EntityType.Npc;
        public NpcType npcType = NpcType.Npc;
        public Relation relate = Relation.Enemy;
        public SightData sight;
        public float interval = 0.1f;
        private IModelEntity _entity;
        /// <summary>
        /// Starts at 0, so the first Tick fires once now reaches interval.
        /// </summary>
        private double _prevTime;

        public void SetEntity(IEntity value)
        {
            _entity = (IModelEntity)value;
        }

        public void Tick(double now)
        {
            // Example: with prev 4.95, now 5.00 and interval 0.1, the difference 0.05 is under
            // 0.1, so nothing happens.
            if (now - _prevTime < interval) return;
            _prevTime = now;
            using var v = new RecycleListVO<IModelEntity>();
            var list = v.list;
            var op = new SightSearch
            {
                aoi = _entity.aoi,
                agent = SightAgent.Agent(_entity),
                searchRange = 10f,
                work = SightWork.Hit,
            };
            sight.GetInsight(op, list);
            for (var i = 0; i < list.Count; i++)
            {
                var t = list[i];
                if (!is_valid(t)) continue;
                // Writes only when the entity is not already targeting this NPC.
                if (t.targets.GetSlot(TargetType.Current) != _entity.id)
                    t.targets.Set(TargetType.Current, _entity);
            }
        }

        /// <summary>
        /// Rejects inactive or hidden entities and those in Back or Plot mode. Entity and NPC types
        /// are bit masks, and the NPC mask is checked only for entities flagged Npc. The relation
        /// from this NPC to the target must overlap relate.
        /// </summary>
        private bool is_valid(IModelEntity t)
        {
            if (!t.active) return false;
            if (!t.visible) return false;
            if (t.mode == ActionMode.Back) return false;
            if (t.mode == ActionMode.Plot) return false;
            if ((t.entityType & entityType) == 0) return false;
            if ((t.entityType & EntityType.Npc) != 0 && (t.npcType & npcType) == 0) return false;
            if ((_entity.GetRelationTo(t) & relate) == 0) return false;
            return true;
        }

        public void Enter()
        {
        }

        public void Exit()
        {
        }
    }
}
