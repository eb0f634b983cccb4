using System;
using System.Collections.Generic;

namespace pure.refactor.serialize
{
    /// <summary>
    /// A table of distinct values in first-added order; IndexOf adds a value it has not seen.
    /// </summary>
    public class ValuePool<T> : IDisposable
    {
        private readonly List<T> _list = new List<T>();
        private readonly Dictionary<T, int> _index = new Dictionary<T, int>();

        public int Count { get { return _list.Count; } }

        public T this[int index] { get { return _list[index]; } }

        public int IndexOf(T value)
        {
            int i;
            if (!_index.TryGetValue(value, out i))
            {
                i = _list.Count;
                _list.Add(value);
                _index.Add(value, i);
            }
            return i;
        }

        public void Dispose()
        {
            _list.Clear();
            _index.Clear();
        }
    }
}
