/*
 * Holds an entity's targets in one slot per TargetType, each storing only an id and a time. The
 * entity is looked up through EntityManager on every read, so a target that no longer exists reads
 * as null. With oneFocus set, assigning Current clears HostFocus and vice versa. When the owner is
 * the host, HostFocus targets are also gathered into FocusList sets grouped by entity type, which
 * PurgeFocusList prunes.
 */
using System;
using System.Collections.Generic;
using game.manager;
using game.mono.data;
using pure.stateMachine;
using UnityEngine;

namespace game.ai.entity
{
    public class TargetCollection
    {
        /// <summary>
        /// Slots are indexed by (int)TargetType, so every TargetType value must lie between 0 and
        /// the count of values minus 1.
        /// </summary>
        private static readonly int LENGTH = Enum.GetValues(typeof(TargetType)).Length;

        private readonly Slot[] _slots = new Slot[LENGTH];

        public bool oneFocus;

        public TargetCollection Set(TargetType type, IModelEntity target, double time)
        {
            // A null target stores id 0, which Slot.entity resolves to null.
            var id = target != null ? target.id : 0L;
            var newSlot = new Slot(id, time);
            _slots[(int) type] = newSlot;

            // Only a non-null assignment clears the other focus slot; setting null leaves it as it
            // was.
            if (oneFocus && target != null)
            {
                if (type == TargetType.Current)
                    _slots[(int) TargetType.HostFocus] = default;
                else if (type == TargetType.HostFocus)
                    _slots[(int) TargetType.Current] = default;
            }

            if (target != null && type == TargetType.HostFocus)
                if (support_focus())
                    GetFocusList(target.entityType).entities.Add(target);

            return this;
        }

        private readonly IModelEntity _entity;

        public TargetCollection Set(TargetType type, IModelEntity target)
        {
            // Stamps the slot with the owner entity's clock.
            return Set(type, target, _entity.time.time);
        }

        public IModelEntity Get(TargetType type)
        {
            return _slots[(int) type].entity;
        }

        public IModelEntity Get(TargetType type, out double time)
        {
            time = _slots[(int) type].time;
            return _slots[(int) type].entity;
        }

        public TargetCollection SetSlot(TargetType type, Slot s)
        {
            _slots[(int) type] = s;
            return this;
        }

        public Slot GetSlot(TargetType type)
        {
            return _slots[(int) type];
        }

        public TargetCollection Clear()
        {
            Array.Clear(_slots, 0, LENGTH);
            return this;
        }

        public TargetCollection Back()
        {
            for (var i = 0; i < LENGTH; i++)
            {
                // LastAttack survives Back; every other slot is reset.
                if (i == (int) TargetType.LastAttack) continue;
                _slots[i] = default;
            }

            return this;
        }

        public struct Slot
        {
            public readonly long id;
            public readonly double time;

            public Slot(long id = 0, double time = 0)
            {
                this.id = id;
                this.time = time;
            }

            public IModelEntity entity
            {
                get
                {
                    // Id 0 means empty and skips the lookup.
                    if (id == 0 || !EntityManager.TryFind(id, out IModelEntity en)) return null;
                    return en;
                }
            }

            public static implicit operator long(Slot v)
            {
                return v.id;
            }
        }

        private readonly List<FocusList> _list = new List<FocusList>();

        public TargetCollection(IModelEntity entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// 必须是主角才有
        /// </summary>
        /// <returns></returns>
        private bool support_focus()
        {
            return _entity != null && _entity.isHost;
        }

        public FocusList GetFocusList(EntityType e)
        {
            // Non-host entities get null; otherwise the list for this entity type is found by
            // linear search, or created once and kept.
            if (!support_focus()) return null;
            foreach (var o in _list)
                if (o.type == e)
                    return o;

            var result = new FocusList
            {
                type = e,
                self = _entity
            };
            _list.Add(result);
            return result;
        }

        public void PurgeFocusList()
        {
            foreach (var o in _list)
                o.CleanUp();
        }
    }

    public class FocusList
    {
        public readonly HashSet<IModelEntity> entities = new HashSet<IModelEntity>();

        internal EntityType type;
        internal IModelEntity self;

        internal void CleanUp()
        {
            // 安全区的策略不一样
            if ((self.terrain & TerrainLayer.Safe) != 0)
            {
                // Inside a safe area every focus entry is dropped.
                entities.Clear();
                return;
            }

            // Elsewhere a target leaves the set when it is inactive, being disposed, Dead or Back,
            // or no longer an enemy of the owner.
            entities.RemoveWhere(o =>
            {
                if (!o.active || o.willDispose) return true;
                if (o.mode == ActionMode.Dead || o.mode == ActionMode.Back) return true; // mode 有延迟
                if ((self.GetRelationTo(o) & Relation.Enemy) == 0) return true;
                return false;
            });
        }
    }
}
