/*
 * Base for lists whose items are updated in a pass. Execute marks the list as updating, calls
 * OnExecute over the live list, and then purges slots that removals nulled during the pass, so
 * indices stay stable while the pass iterates. The list is rented from ListPool and returned on
 * Dispose or finalization. Null and duplicate adds are rejected, and the optional equalitor is
 * used by Remove, Contains and Find.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;


namespace pure.ticker
{
    public abstract class UpdateList<T, Arg> : IDisposable, IEnumerable<T> where T : class
    {

        protected bool disposed { get; private set; }
        protected bool clearing { get; private set; }

        public bool Add(T t)
        {
            // The duplicate check uses List.Contains with default equality, not equalitor.
            if (t == null || _queue.Contains(t)) return false;
            _queue.Add(t);
            return true;
        }

        public bool Remove(T t)
        {
            // Removes the first match found with equalitor or default equality; it is true only
            // when a match exists and the removed slot was not already null.
            return t != null && Remove(_queue.FindIndex(x => (equalitor ?? EqualityComparer<T>.Default).Equals(x, t))) != null;
        }

        /// <summary>
        /// During Execute the slot is nulled and a purge is flagged instead of shifting items.
        /// Example: removing index 2 of 5 mid-pass keeps the count at 5, so the running loop's
        /// bound stays valid. An index of -1 returns default.
        /// </summary>
        public T Remove(int index)
        {
            if (index != -1)
            {
                var t = _queue[index];
                if (_updating)
                {
                    _queue[index] = null;
                    _needpurge = true;
                    return t;
                }

                _queue.RemoveAt(index);
                return t;
            }

            return default;
        }

        protected abstract void OnExecute(IList<T> queue, Arg arg);

        /// <summary>
        /// finally resets the flag and purges even when a ticker throws; the exception still
        /// propagates.
        /// </summary>
        public void Execute(Arg arg)
        {
            try
            {
                _updating = true;
                OnExecute(_queue, arg);
            }
            finally
            {
                _updating = false;
                purge_items();
            }
        }

        private bool _needpurge;
        private bool _updating;

        /// <summary>
        /// Walks backwards so RemoveAt does not skip items. It is skipped after dispose, while a
        /// pass is still running, or when nothing was removed.
        /// </summary>
        private void purge_items()
        {
            if (disposed) return;
            if (_updating) return;
            if (!_needpurge) return;
            _needpurge = false;
            for (var i = _queue.Count; --i >= 0;)
            {
                if (_queue[i] == null)
                {
                    _queue.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Contains(null) is true while any removed slot is still waiting to be purged.
        /// </summary>
        public bool Contains(T item)
        {
            var count = _queue.Count;
            if (item == null)
            {
                for (var i = 0; i < count; i++)
                {
                    if (_queue[i] == null)
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                var comparer = equalitor ?? System.Collections.Generic.EqualityComparer<T>.Default;
                for (var i = 0; i < count; i++)
                {
                    if (comparer.Equals(_queue[i], item))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the stored element that matches, which can be a different instance from item
        /// under equalitor.
        /// </summary>
        public T Find(T item)
        {
            var count = _queue.Count;
            if (item == null)
            {
                for (var i = 0; i < count; i++)
                {
                    if (_queue[i] == null)
                    {
                        return _queue[i];
                    }
                }

                return default;
            }
            else
            {
                var comparer = equalitor ?? System.Collections.Generic.EqualityComparer<T>.Default;
                for (var i = 0; i < count; i++)
                {
                    if (comparer.Equals(_queue[i], item))
                    {
                        return _queue[i];
                    }
                }

                return default;
            }
        }

        /// <summary>
        /// 清除所有打tick对象。
        /// </summary>
        public virtual void Clear()
        {
            // clearing is visible to a running pass, and TickerHeap breaks on it. _updating is
            // reset so that Remove calls made afterwards remove items directly.
            clearing = true;
            _queue.Clear();
            _updating = false;
            clearing = false;
        }

        [PublicAPI] public IEqualityComparer<T> equalitor;

        public int size => _queue.Count;

        /// <summary>
        /// Rented from ListPool and released exactly once, in do_dispose.
        /// </summary>
        private List<T> _queue = utils.memory.ListPool<T>.Get();

        public IEnumerator<T> GetEnumerator()
        {
            return _queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [PublicAPI]
        public string name { get; set; }

        /// <summary>
        /// Returns default for an index out of range or after dispose.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (_queue == null) return default;
                lock (_queue)
                {
                    if (index < 0 || index >= _queue.Count) return default;
                    return _queue[index];
                }
            }
        }

        /// <summary>
        /// Returns the pooled list if Dispose was never called.
        /// </summary>
        ~UpdateList()
        {
            do_dispose();
        }

        public void Dispose()
        {
            do_dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag stops the list from being released to the pool twice; afterwards
        /// _queue is null.
        /// </summary>
        private void do_dispose()
        {
            if (disposed) return;
            disposed = true;
            if (_queue != null)
            {
                utils.memory.ListPool<T>.Release(_queue);
            }

            _queue = null;
        }

        /// <summary>
        /// Iterates a copy, so the action may add or remove items. Slots nulled mid-pass but not
        /// yet purged are passed in as null.
        /// </summary>
        public void Foreach(Action<T> action)
        {
            foreach (var o in _queue.ToArray())
            {
                action(o);
            }
        }
    }
}
