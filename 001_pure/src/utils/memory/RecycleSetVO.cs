/*
 * A struct for a using block: the first read of hashSet takes a set from a static pool, and
 * Dispose clears the set and returns it.
 */
using System;
using System.Collections.Generic;

namespace pure.utils.memory
{
    public struct RecycleSetVO<T> : IDisposable
    {
        private static readonly ObjectPool<HashSet<T>> s_pool = new ObjectPool<HashSet<T>>();
        private HashSet<T> _set;

        public HashSet<T> hashSet { get { return _set ?? (_set = s_pool.Get()); } }

        public void Dispose()
        {
            if (_set != null)
            {
                _set.Clear();
                s_pool.Release(_set);
            }
            _set = null;
        }
    }
}
