using System;
using System.Collections.Generic;

namespace pure.database
{
    public static class ZeroBuffer<T>
    {
        public static readonly T[] Buffer = new T[0];
    }

    /// <summary>
    /// An array list whose AddRange takes another SimpleList without an enumerator.
    /// </summary>
    public class SimpleList<T>
    {
        private T[] _items = new T[8];

        public int Count { get; private set; }

        public T this[int index] { get { return _items[index]; } }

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
        private readonly Dictionary<K, int> _index = new Dictionary<K, int>();

        public int Count { get { return _keys.Count; } }

        public V this[K key]
        {
            get { return _values[_index[key]]; }
            set
            {
                int i;
                if (_index.TryGetValue(key, out i))
                {
                    _values[i] = value;
                    return;
                }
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

        public void Clear()
        {
            _keys.Clear();
            _values.Clear();
            _index.Clear();
        }
    }
}
