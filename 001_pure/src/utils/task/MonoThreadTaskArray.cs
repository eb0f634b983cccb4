/*
 * Spreads tasks over a fixed set of background threads, and each worker keeps its own list of
 * pending tasks. AddTask picks a worker round-robin from a counter shared by all instances. Each
 * worker polls on a short interval, moves its pending tasks into a private list under a lock, then
 * runs them outside the lock and logs any exception. Work must run before AddTask; until then
 * tasks are dropped and countTasks reports 0. Stop only raises a flag, which each worker checks
 * before each batch and before each task.
 */
using System.Diagnostics;
using System.Text;
using System.Threading;

using pure.database;
using UnityEngine;


namespace pure.utils.task
{
    internal class MonoThreadTaskArray : MonoThreadPool
    {
        private task_worker[] _workers;
        /// <summary>
        /// Static, so the round-robin sequence is shared by every instance of this pool.
        /// </summary>
        private static int task_idx;
        private int _cnt_threads;
        private bool _stoped;

        internal override void AddTask(IThreadTask t)
        {
            if (_workers == null)
            {
                return;
            }

            // Interlocked gives concurrent callers distinct counter values; with 4 threads, the
            // values 1,2,3,4,5 go to workers 1,2,3,0,1.
            int idx = Interlocked.Increment(ref task_idx) % _cnt_threads;
            _workers[idx].Add(t);
        }

        internal override int countTasks
        {
            get
            {
                if (_workers == null)
                {
                    return 0;
                }

                var cnt = 0;
                foreach (var worker in _workers)
                {
                    cnt += worker.Size();
                }

                return cnt;
            }
        }

        internal override string GetStatus()
        {
            _sb.Clear();
            _sb.AppendFormat("total : {0} \r\n", countTasks.ToString());
            if (_workers != null)
            foreach (var worker in _workers)
            {
                _sb.AppendFormat("thread [{0}], {1} \r\n", worker.id, worker.Size());
            }

            return _sb.ToString();
        }

        internal override void Work(int cnt)
        {
            _cnt_threads = cnt;
            _workers = new task_worker[cnt];
            for (int i = 0; i < cnt; i++)
            {
                // Each worker runs a batch at most every 5 ms and starts its own background thread
                // at once.
                var tw = new task_worker(i, 5, this);
                _workers[i] = tw;
                tw.Start();
            }
        }

        protected override void Stop()
        {
            _stoped = true;
        }

        private readonly StringBuilder _sb = new StringBuilder();


        private class task_worker
        {
            readonly private int _sleep;

            // 可以使用lock列表, 但是比较烦, 占用线程就算了, 还要加锁和等待
            // 这里只是暂时的.
            private SimpleList<IThreadTask> _sharedList = new SimpleList<IThreadTask>();
            /// <summary>
            /// Touched only by the worker thread, so tasks run without holding _root.
            /// </summary>
            private SimpleList<IThreadTask> _safeList = new SimpleList<IThreadTask>();
            private Thread _thread;

            // 0 ~ cnt -1 为线程id
            internal readonly int id;
            private MonoThreadTaskArray _me;

            /// <summary>
            /// Guards _sharedList, the list other threads append to through Add.
            /// </summary>
            private readonly object _root = new object();

            internal task_worker(int idx, int sleep, MonoThreadTaskArray m)
            {
                id = idx;
                _sleep = sleep;
                _me = m;
            }

            internal void Start()
            {
                // Start does nothing while the thread is alive; update clears _thread on exit, so
                // a later Start can make a new thread.
                if (this._thread != null && this._thread.IsAlive)
                {
                    return;
                }

                this._thread = new Thread(this.update)
                {
                    Name = string.Format("_background_thread_{0}__", id),
                    IsBackground = true
                };
                _thread.Start();
            }

            internal int Size()
            {
                lock (_root)
                {
                    // Counts tasks still waiting in _sharedList plus those in the batch being run.
                    return _safeList.Count + _sharedList.Count;
                }
            }

            private void update()
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                long dur = 0;

                while (true)
                {
                    if (!_me || _me._stoped)
                    {
                        break;
                    }

                    if (_sleep > 0)
                    {
                        long now = sw.ElapsedMilliseconds;
                        // Runs a batch at most once per _sleep ms and sleeps 1 ms between checks;
                        // with _sleep 5 and dur 0, a check at 3 ms sleeps and a check at 5 ms runs
                        // and sets dur to 5.
                        if (now - dur < _sleep)
                        {
                            Thread.Sleep(1);
                            continue;
                        }

                        dur = now;
                    }

                    lock (_root)
                    {
                        // The lock is held only for this move, so Add never waits on a running
                        // task, and a task that adds to its own worker lands in the next batch.
                        _safeList.AddRange(_sharedList);
                        _sharedList.Clear();
                    }

                    for (int i = 0; i < _safeList.Count; i++)
                    {
                        // On stop, the rest of the batch is skipped and then dropped by the Clear
                        // below.
                        if (!_me || _me._stoped)
                        {
                            break;
                        }

                        try
                        {
                            _safeList[i].Call();
                        }
                        catch (System.Exception e)
                        {
                            // A failing task is logged and the loop goes on with the next one.
                            UnityEngine.Debug.LogException(e);
                        }
                    }

                    _safeList.Clear();
                }

                _thread = null;
            }

            internal void Add(IThreadTask runner)
            {
                lock (_root)
                {
                    _sharedList.Add(runner);
                }
            }
        }
    }
}
