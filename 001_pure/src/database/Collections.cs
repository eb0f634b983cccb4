/*
 * Collection types: one shared empty array per element type, SimpleList (a growable array),
 * UnorderedSet, and HashMap. HashMap keeps keys and values in parallel lists in insertion order
 * and maps each key to its list position. HashMap also has a static pool: Get takes a map from it
 * and Back clears a map and returns it.
 */
using System;
using System.Collections.Generic;

namespace pure.database
{
    public static class ZeroBuffer<T>
    {
        /// <summary>
        /// One zero-length array is shared by every caller for each T.
        /// </summary>
        public static readonly T[] Buffer = new T[0];
    }

    /// <summary>
    /// An array list whose AddRange takes another SimpleList without an enumerator.
    /// </summary>
    public class SimpleList<T> : IList<T>
    {
        /// <summary>
        /// The array starts with 8 slots, and Add doubles it when full.
        /// </summary>
        private T[] _items = new T[8];

        public int Count { get; private set; }

        public T this[int index] { get { return _items[index]; } set { _items[index] = value; } }

        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// The search covers only the first Count slots, so unused slots are never matched.
        /// </summary>
        public int IndexOf(T item) { return Array.IndexOf(_items, item, 0, Count); }

        public bool Contains(T item) { return IndexOf(item) >= 0; }

        public void CopyTo(T[] array, int index) { Array.Copy(_items, 0, array, index, Count); }

        public void Insert(int index, T item)
        {
            // Add grows the array and bumps Count first, then the copy shifts the tail right. For
            // example, [a,b,c] with x inserted at 1 becomes [a,b,c,x], then [a,b,b,c], then
            // [a,x,b,c].
            Add(item);
            Array.Copy(_items, index, _items, index + 1, Count - 1 - index);
            _items[index] = item;
        }

        public void RemoveAt(int index)
        {
            Array.Copy(_items, index + 1, _items, index, --Count - index);
            // The vacated last slot is cleared so the array holds no stale reference.
            _items[Count] = default;
        }

        public bool Remove(T item)
        {
            var i = IndexOf(item);
            if (i < 0) return false;
            RemoveAt(i);
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < Count; i++) yield return _items[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Add(T item)
        {
            if (Count == _items.Length) Array.Resize(ref _items, Count * 2);
            _items[Count++] = item;
        }

        public void AddRange(SimpleList<T> other)
        {
            for (int i = 0; i < other.Count; i++) Add(other._items[i]);
        }

        public void Clear()
        {
            // Only used slots are cleared; capacity is kept.
            Array.Clear(_items, 0, Count);
            Count = 0;
        }
    }

    /// <summary>
    /// A set with no defined order.
    /// </summary>
    public class UnorderedSet<T> : HashSet<T>
    {
    }
}

namespace pure.database.kv
{
    /// <summary>
    /// A map that can also be walked by index in insertion order.
    /// </summary>
    public class HashMap<K, V>
    {
        private readonly List<K> _keys = new List<K>();
        private readonly List<V> _values = new List<V>();
        /// <summary>
        /// Maps each key to its position in _keys and _values, so all three must change together.
        /// </summary>
        private readonly Dictionary<K, int> _index = new Dictionary<K, int>();

        public HashMap()
        {
        }

        public HashMap(int capacity)
        {
            _keys.Capacity = capacity;
            _values.Capacity = capacity;
        }

        public int Count { get { return _keys.Count; } }

        public V this[K key]
        {
            // A missing key gives default(V) instead of throwing.
            get { return _index.TryGetValue(key, out var i) ? _values[i] : default(V); }
            set
            {
                int i;
                if (_index.TryGetValue(key, out i))
                {
                    _values[i] = value;
                    return;
                }
                // A new key goes at the end, and its position is the count before the append.
                _index.Add(key, _keys.Count);
                _keys.Add(key);
                _values.Add(value);
            }
        }

        public bool TryGet(K key, out V value)
        {
            int i;
            bool ok = _index.TryGetValue(key, out i);
            value = ok ? _values[i] : default;
            return ok;
        }

        public void Get(int i, out K key, out V value)
        {
            key = _keys[i];
            value = _values[i];
        }

        private static readonly Stack<HashMap<K, V>> s_pool = new Stack<HashMap<K, V>>();

        public static HashMap<K, V> Get()
        {
            return s_pool.Count > 0 ? s_pool.Pop() : new HashMap<K, V>();
        }

        public static void Back(HashMap<K, V> map)
        {
            map.Clear();
            s_pool.Push(map);
        }

        public void Add(K key, V value)
        {
            // Dictionary.Add throws on a duplicate key before either list changes.
            _index.Add(key, _keys.Count);
            _keys.Add(key);
            _values.Add(value);
        }

        public bool Remove(K key)
        {
            int i;
            if (!_index.TryGetValue(key, out i)) return false;
            remove_at(i);
            return true;
        }

        public int RemoveAll(Predicate<V> match)
        {
            var n = 0;
            // The walk runs backward so removals do not shift items that are still to be checked.
            for (var i = _keys.Count - 1; i >= 0; i--)
            {
                if (!match(_values[i])) continue;
                remove_at(i);
                n++;
            }
            return n;
        }

        public void Copy(HashMap<K, V> rhs)
        {
            Clear();
            for (var i = 0; i < rhs.Count; i++) Add(rhs._keys[i], rhs._values[i]);
        }

        private void remove_at(int i)
        {
            _index.Remove(_keys[i]);
            _keys.RemoveAt(i);
            _values.RemoveAt(i);
            // Items after i move down one place, so their stored positions are rewritten; this
            // makes a removal cost grow with the number of items after i.
            for (var j = i; j < _keys.Count; j++) _index[_keys[j]] = j;
        }

        public void Clear()
        {
            _keys.Clear();
            _values.Clear();
            _index.Clear();
        }
    }
}
