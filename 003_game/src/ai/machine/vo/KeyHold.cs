/*
 * Holds a per-slot duration map taken from the HashMap pool and hands it back on Dispose or
 * finalisation, plus a static check of whether a controlling entity is holding fire on a slot.
 */
using System;
using game.ai.entity;
using pure.database;
using pure.database.kv;

namespace game.ai.machine.vo
{
    public class KeyHold : IDisposable
    {
        private bool                          _disposed;
        private  HashMap<int, float>          _cache       = HashMap<int, float>.Get();
        /// <summary>
        /// True only for host or player entities that are alive, not under Chaos, and whose current
        /// Fire operation uses the given slot.
        /// </summary>
        public  static bool IsHold(IModelEntity host, int slot)
        {
            if ((host.entityType & (EntityType.Host | EntityType.Player)) == 0)
            {
                return false; //不是主控制的一方
            }
            if (host.mode == game.mono.data.ActionMode.Dead)
            {
                return false; //已死亡
            }

            if ((host.buffMode & game.mono.data.BuffControlMode.Chaos) != 0)
            {
                return false; //混乱效果
            }
            bool fireEngaged = host.operation.TryGet(OperationCode.Fire, out OperationVO vo) && vo.slot == slot;
            return fireEngaged;
        }

        public void Add(int slot, float duration)
        {
            // Overwrites any earlier duration for the slot.
            _cache[slot] = duration;
        }
        public bool TryGet(int slot, out float duration)
        {
            return _cache.TryGet(slot, out duration);
        }
        public void Copy(KeyHold src)
        {
            _cache.Copy(src._cache);
        }

        /// <summary>
        /// The _disposed guard returns the map to the pool only once however often Dispose runs;
        /// afterwards the map is null, so Add, TryGet and Copy need an undisposed instance.
        /// </summary>
        private void do_dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (_cache != null)
            {
                HashMap<int, float>.Back(_cache);
                _cache = null;
            }
        }

        ~KeyHold()
        {
            do_dispose();
        }

        public void Dispose()
        {
            do_dispose();
            System.GC.SuppressFinalize(this);
        }
    }
}
