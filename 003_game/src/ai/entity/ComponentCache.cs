/*
 * Caches component lists per type. Each list is filled once from a GameObject's hierarchy,
 * including inactive objects, and later requests are served from the cache. Lists come from
 * ListPool and go back to it on Clear or Dispose. A type that is not yet cached can only be filled
 * on the main thread; on other threads the lookup returns default or an empty buffer.
 */
using System;
using System.Collections.Generic;
using pure.database;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace game.ai.entity
{
    internal class ComponentCache : IDisposable
    {
        private bool _disposed;

        private abstract class CacheBase
        {
            internal Type type;
            internal abstract void Dispose();
        }

        /// <summary>
        /// Holds one type's list; Get returns its first component, or default when the list is
        /// empty.
        /// </summary>
        private class Cache<T> : CacheBase
        {
            private List<T> _list = ListPool<T>.Get();
            internal T Get()
            {
                if (_list.Count <= 0)
                {
                    return default(T);
                }
                return _list[0];
            }
            internal void GetList(List<T> to)
            {
                to.AddRange(_list);
            }
            internal IList<T> GetList()
            {
                return _list;
            }
            internal void Fill(GameObject o)
            {
                o.GetComponentsInChildren(true, _list);
            }
            internal override void Dispose()
            {
                if (_list != null)
                {
                    ListPool<T>.Release(_list);
                }
                _list = null;
            }

        }

        private RecycleList<CacheBase> _cache = new RecycleList<CacheBase>();
        
        /// <summary>
        /// A cache hit is matched by exact type and ignores obj, so results stay tied to the object
        /// passed on the first request until Clear is called.
        /// </summary>
        private Cache<T> get_or_create<T>(GameObject obj)
        {
            Type tar = typeof (T);
            for (int i = 0; i < _cache.Count; i++)
            {
                if (_cache[i].type == tar)
                {
                    return _cache[i] as Cache<T>;
                }
            }
            if (!ThreadSystem.isMainThread)
            {
                return null;
            }

            Cache<T> ca = new Cache<T> {type = tar};
            ca.Fill(obj);
            _cache.Add(ca);
            return ca;
        }

        public T Get<T>(GameObject obj)
        {
            Cache<T> ca = get_or_create<T>(obj);
            if (ca == null)
            {
                return default(T);
            }
            return ca.Get();
        }

        /// <summary>
        /// Returns the cached list itself, so callers see any later changes to it. A null object
        /// returns the shared empty buffer without touching the cache.
        /// </summary>
        public IList<T> GetList<T>(GameObject obj)
        {
            if (!obj)
            {
                return ZeroBuffer<T>.Buffer;
            }
            Cache<T> ca = get_or_create<T>(obj);
            if (ca == null)
            {
                return ZeroBuffer<T>.Buffer;
            }
            return ca.GetList();
        }

        /// <summary>
        /// Appends into to, and leaves it unchanged off the main thread when the type is not
        /// cached.
        /// </summary>
        public void GetList<T>(GameObject obj,List<T> to)
        {
            Cache<T> ca = get_or_create<T>(obj);
            if (ca != null)
            {
                ca.GetList(to);
            }
        }


        /// <summary>
        /// Dispose and the finalizer share dispose_list, and its _disposed flag makes it run only
        /// once.
        /// </summary>
        public void Dispose()
        {
            dispose_list();
            GC.SuppressFinalize(this);
        }

        ~ComponentCache()
        {
            dispose_list();
        }

        private void clear_cache()
        {
            if (_cache == null)
            {
                return;
            }
            List<CacheBase> list = _cache;
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                list[i].Dispose();
            }
            _cache.Clear();
        }

        /// <summary>
        /// Drops every cached type but keeps the container, so the cache can be filled again.
        /// </summary>
        public void Clear()
        {
            clear_cache();
        }
        private void dispose_list()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_cache != null)
            {
                clear_cache();
                _cache.Dispose();
                _cache = null;
            }
        }
    }
}
