/*
 * Runs requests with limited concurrency. Load queues a request unless an equal waiting or running
 * one can be shared. Start moves waiting requests into pooled LoadUnits up to the limit and runs
 * each as a coroutine. When one finishes, its unit goes back to the pool and Start is called
 * again, so the queue drains itself.
 */
using System;
using System.Collections;
using pure.utils.task;

namespace pure.net
{
    class LoadUnit
    {
        internal Request request;
    }

    public class LoadQueue
    {
        readonly IdlePool _idle;
        readonly RequestPool _waiting = new RequestPool();
        readonly RunningPool _running;

        public LoadQueue(int max)
        {
            _idle = new IdlePool(max);
            _running = new RunningPool(max);
        }

        public TReq Load<TReq>(TReq req, bool immediate = false) where TReq : Request
        {
            Request rhs;
            // An existing request is reused only if ShareRequest accepts it and it is a TReq;
            // otherwise the new request is queued even when a matching one exists.
            if ((_waiting.TryGet(req, out rhs) || _running.TryGet(req, out rhs)) && req.ShareRequest(rhs) && rhs is TReq share)
                return share;
            _waiting.Add(req);
            if (immediate)
                Start();
            return req;
        }

        public TReq Load<T, TReq>(TReq req, Action<TReq> callback, bool immediate = false) where T : class where TReq : Request<T, TReq>
        {
            // Loads without starting so the callback is attached before any Start. When the
            // request is shared, the callback goes on the shared request's events.
            req = Load(req);
            req.events += callback.Invoke;
            if (immediate)
                Start();
            return req;
        }

        public void LoadAsset(Req_AssetFile req, Action<Req_AssetFile, LoadResult> callback)
        {
            req.AddListener(callback);
            Load(req);
        }

        /// <summary>
        /// Only waiting requests are dropped; running ones go on to completion.
        /// </summary>
        public void ClearRequest()
        {
            _waiting.Clear();
        }

        public void Start()
        {
            // Example: a limit of 2 with 5 waiting starts 2. The other 3 start one at a time as
            // earlier ones finish.
            while (!_running.Full() && !_waiting.Empty())
            {
                var unit = _idle.Pop();
                unit.request = _waiting.Pop();
                _running.Add(unit);
                CoroutineTask.StartCoroutine(run(unit));
            }
        }

        IEnumerator run(LoadUnit unit)
        {
            var req = unit.request;
            using (var runner = req.CreateRunner())
            {
                var e = runner.Start();
                while (e.MoveNext())
                {
                    // Progress is reported once per coroutine step, before yielding a frame.
                    req.OnProgress(runner.byteLoaded, runner.byteTotal);
                    yield return null;
                }
                // Memory loaders report success through the request but leave failures to the queue.
                if (runner.error && !req.isDone)
                    req.OnError();
            }
            // Runs after the using block has disposed the runner. The unit is emptied before
            // pooling so it holds no reference to the finished request.
            _running.Remove(unit);
            unit.request = null;
            _idle.Release(unit);
            Start();
        }
    }
}
