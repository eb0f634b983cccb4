/*
 * Looks up numeric entity properties by id under one lock. Temporary property buffs are checked
 * first, in the order they were added. After them comes a local cache, which on a miss is filled
 * from the Lua bridge for the bound entity. Values set directly go into the cache, so an active
 * buff that defines the same id still takes precedence.
 */
using System.Collections.Generic;
using game.ai.auxliliary;
using game.ai.personality;
using game.lua;
using pure.database.kv;
using pure.stateMachine;

namespace game.ai.entity
{
    public class PropertyCollection
    {
        private IModelEntity _entity;
        private readonly object _root = new object();
        private readonly HashMap<int, float> _cache = new HashMap<int, float>();
        
        private readonly List<AuxBuff_Properites> _tempProperites = new List<AuxBuff_Properites>();

        internal PropertyCollection Set(IModelEntity val)
        {
            _entity = val;
            return this;
        }

        internal void Add(AuxBuff_Properites buff)
        {
            lock (_root)
            {
                _tempProperites.Add(buff);
            }
        }

        internal void Remove(AuxBuff_Properites buff)
        {
            lock (_root)
            {
                _tempProperites.Remove(buff);
            }
        }

        /// <summary>
        /// The first buff that defines id wins. On a cache miss the value is fetched through
        /// BridgeCallLua and cached, so later calls avoid the bridge until Clear.
        /// </summary>
        public float Get(int id)
        {
            lock (_root)
            {
                float val;
                for (int i = 0; i < _tempProperites.Count; i++)
                {
                    if (_tempProperites[i].TryGet(id, out val))
                    {
                        return val;
                    }
                }
                if (!_cache.TryGet(id, out val) && _entity != null)
                {
                    val = BridgeCallLua.GetProperty(_entity.id, id);
                    _cache.Add(id, val);
                }

                return val;
            }
        }

        /// <summary>
        /// Writes only the cache and leaves the temporary buffs unchanged.
        /// </summary>
        public void Set(int id, float val)
        {
            lock (_root)
            {
                _cache[id] = val;
            }
        }

        /// <summary>
        /// Overwrites the cache with each unit's value; a field that appears more than once keeps
        /// its last value.
        /// </summary>
        public void Set(IList<NpcPropertyUnit> units)
        {
            lock (_root)
            {
                for (int i = 0; i < units.Count; i++)
                {
                    var unit = units[i];
                    _cache[unit.field] = unit.value;
                }
            }
        }

        /// <summary>
        /// Empties the cache so the next Get of each id asks the Lua bridge again; temporary buffs
        /// are kept.
        /// </summary>
        public void Clear()
        {
            lock (_root)
            {
                _cache.Clear();
            }
        }
    }
}
