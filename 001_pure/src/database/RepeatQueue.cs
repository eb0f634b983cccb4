/*
 * A first-in, first-out queue built on a linked list that drops its oldest items to stay within a
 * fixed size. It can also remove items of one type that match a predicate.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace pure.database
{
    /// <summary>
    /// Queue holding at most max items; enqueuing into a full queue drops the oldest.
    /// </summary>
    public class RepeatQueue<T> : IEnumerable<T>
    {
        private readonly LinkedList<T> _items = new LinkedList<T>();
        private readonly int _max;

        public RepeatQueue(int max)
        {
            _max = max;
        }

        public int Count => _items.Count;

        public void Enqueue(T item)
        {
            // With max 3 and items a, b, c, enqueuing d removes a, leaving b, c, d.
            if (_items.Count >= _max)
                _items.RemoveFirst();
            _items.AddLast(item);
        }

        public T Dequeue()
        {
            // On an empty queue First is null, so Dequeue throws.
            var item = _items.First.Value;
            _items.RemoveFirst();
            return item;
        }

        public void Remove<TK>(Predicate<TK> match) where TK : T
        {
            var node = _items.First;
            while (node != null)
            {
                // Next is read before the node may be removed, so the walk can go on.
                var next = node.Next;
                // Only items whose runtime type is TK are tested; all others stay.
                if (node.Value is TK k && match(k))
                    _items.Remove(node);
                node = next;
            }
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
