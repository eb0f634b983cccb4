using System;
using System.Diagnostics;
using System.Threading;
#if NETFX_CORE
#endif
using pure.database;
using Debug = UnityEngine.Debug;

namespace pure.utils.task
{
    internal class TaskThread : IDisposable
    {
        private Thread _thread;

        internal readonly int id;
        private readonly int _sleep;

        private SimpleList<IThreadTask> _sharedList = new SimpleList<IThreadTask>();
        private SimpleList<IThreadTask> _safeList = new SimpleList<IThreadTask>();

        private readonly object _root = new object();
        private bool _disposed;

        internal TaskThread(int idx, int sleep)
        {
            id = idx;
            _sleep = sleep;
        }

        internal void Start()
        {
            if (_thread != null && _thread.IsAlive) return;

            _thread = new Thread(update)
            {
                Name = $"_background_thread_{id}__", IsBackground = true
            };
            _thread.Start();
        }

        private void update()
        {
            var watch = new Stopwatch();
            watch.Start();

            var time = 0L;
            while (true)
            {
                if (_disposed) break;
                if (_sleep > 0)
                {
                    var t = watch.ElapsedMilliseconds;

                    if (t - time < _sleep)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    time = t;
                }

                lock (_root)
                {
                    _safeList.AddRange(_sharedList);
                    _sharedList.Clear();
                }

                if (_safeList.Count > 0)
                {
                    for (var same = 0; same < _safeList.Count; same++)
                    {
                        try
                        {
                            _safeList[same].Call();
                        }
                        catch (System.Exception e)
                        {
                            UnityEngine.Debug.LogException(e);
                        }
                    }

                    _safeList.Clear();
                }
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

        private void do_dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _thread = null;
        }

        ~TaskThread()
        {
            do_dispose();
        }

        public void Dispose()
        {
            do_dispose();
            GC.SuppressFinalize(this);
        }
    }
}
