/*
 * Bookkeeping for a load queue. IdlePool hands out a fixed set of preallocated LoadUnits,
 * RequestPool holds waiting requests in FIFO order indexed by uniqueId, and RunningPool lists the
 * units in flight. TryGet on the waiting and running pools lets a new request find an equivalent
 * one to share. None of these classes take locks.
 */
using System.Collections.Generic;
using pure.utils.debug;

namespace pure.net
{
    class IdlePool
    {
        readonly LoadUnit[] _pool;
        int _index;

        internal IdlePool(int max)
        {
            _pool = new LoadUnit[max];
            _index = max;
            for (int i = 0; i < max; ++i)
                _pool[i] = new LoadUnit();
        }

        internal LoadUnit Pop()
        {
            if (_index <= 0) return null;
            return _pool[--_index];
        }

        /// <summary>
        /// Each Release must match an earlier Pop; releasing when all units are already idle would
        /// index past the end of the array.
        /// </summary>
        internal void Release(LoadUnit unit)
        {
            _pool[_index++] = unit;
        }

        internal bool Empty()
        {
            return _index == 0;
        }

        public override string ToString()
        {
            return string.Format("idles [{0}/{1}]", _index, _pool.Length);
        }
    }

    class RequestPool
    {
        readonly Queue<Request> _queue = new Queue<Request>();
        readonly Dictionary<string, Request> _cache = new Dictionary<string, Request>();

        public void Add(Request req)
        {
            _queue.Enqueue(req);
            // Dictionary.Add throws on a duplicate uniqueId, so a request already waiting with the
            // same id must be found with TryGet before adding.
            _cache.Add(req.uniqueId, req);
        }

        internal Request Pop()
        {
            if (_queue.Count == 0) return null;
            var req = _queue.Dequeue();
            _cache.Remove(req.uniqueId);
            return req;
        }

        internal bool Empty()
        {
            return _queue.Count == 0;
        }

        internal void Clear()
        {
            _queue.Clear();
            _cache.Clear();
        }

        public override string ToString()
        {
            return string.Format("waiting [{0}]", _queue.Count);
        }

        internal bool TryGet(Request req, out Request rhs)
        {
            return _cache.TryGetValue(req.uniqueId, out rhs);
        }
    }

    class RunningPool
    {
        readonly int _max;
        List<LoadUnit> _pool = new List<LoadUnit>();

        internal RunningPool(int maxSize)
        {
            _max = maxSize;
        }

        internal void Add(LoadUnit unit)
        {
            // Full reports true once the list holds _max units; Add itself logs and drops a unit
            // only when the list already holds more than _max.
            if (_pool.Count > _max)
            {
                GlobalLogger.Error("Loaderpool reach the maxsize of" + _max);
                return;
            }
            _pool.Add(unit);
        }

        internal void Remove(LoadUnit unit)
        {
            _pool.Remove(unit);
        }

        /// <summary>
        /// Looks for a running request that ShareRequest accepts, so a POST matches only itself.
        /// </summary>
        internal bool TryGet(Request req, out Request rhs)
        {
            rhs = null;
            for (int i = 0; i < _pool.Count; ++i)
            {
                var unit = _pool[i];
                if (unit.request.ShareRequest(req))
                {
                    rhs = unit.request;
                    return true;
                }
            }
            return false;
        }

        internal bool Empty()
        {
            return _pool.Count == 0;
        }

        public override string ToString()
        {
            return string.Format("runnig [{0}/{1}]", _pool.Count, _max);
        }

        internal bool Full()
        {
            return _pool.Count >= _max;
        }
    }
}
