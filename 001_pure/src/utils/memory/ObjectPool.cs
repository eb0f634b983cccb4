using System;
using System.Collections.Generic;

namespace pure.utils.memory
{
    /// <summary>
    /// A thread-safe pool of reusable objects; onCreate runs once for each object it creates.
    /// </summary>
    public class ObjectPool<T> where T : new()
    {
        private readonly Stack<T> _stack = new Stack<T>();
        private readonly Action<T> _onCreate;

        public int countAll { get; private set; }

        public int countInactive { get { lock (_stack) return _stack.Count; } }

        public ObjectPool()
        {
        }

        public ObjectPool(Action<T> onCreate)
        {
            _onCreate = onCreate;
        }

        public T Get()
        {
            lock (_stack)
            {
                if (_stack.Count > 0) return _stack.Pop();
                countAll++;
            }
            var item = new T();
            _onCreate?.Invoke(item);
            return item;
        }

        public void Release(T item)
        {
            lock (_stack) _stack.Push(item);
        }
    }

    public static class ListPool<T>
    {
        private static readonly ObjectPool<List<T>> s_pool = new ObjectPool<List<T>>();

        public static List<T> Get() { return s_pool.Get(); }

        public static void Release(List<T> list)
        {
            list.Clear();
            s_pool.Release(list);
        }
    }

    /// <summary>
    /// A pooled list for one using block: list is taken from ListPool on first use and goes back
    /// on Dispose, so default(RecycleListVO&lt;T&gt;) is ready to use.
    /// </summary>
    public struct RecycleListVO<T> : IDisposable
    {
        private List<T> _list;

        public List<T> list { get { return _list ?? (_list = ListPool<T>.Get()); } }

        public void Dispose()
        {
            if (_list != null) ListPool<T>.Release(_list);
            _list = null;
        }
    }

    /// <summary>
    /// A list that is emptied when disposed, so it can be filled again.
    /// </summary>
    public class RecycleList<T> : List<T>, IDisposable
    {
        public List<T> list => this;
        public void Dispose() { Clear(); }
    }

    /// <summary>
    /// Keeps up to maxSize released items (capacity is the initial stack size) and makes new ones
    /// when empty.
    /// </summary>
    public class CachePool<T> where T : new()
    {
        private readonly Stack<T> _stack;
        private readonly int _maxSize;

        public CachePool(int capacity, int maxSize)
        {
            _stack = new Stack<T>(capacity);
            _maxSize = maxSize;
        }

        public T Get() { return _stack.Count > 0 ? _stack.Pop() : new T(); }

        public void Back(T item)
        {
            if (_stack.Count < _maxSize) _stack.Push(item);
        }
    }
}
