/*
 * Runs one action repeatedly on a named background thread, at most once per _sleep milliseconds,
 * until Dispose or the finalizer sets the stop flag. Exceptions from the action are logged, and
 * looping continues.
 */
using System;
using System.Diagnostics;
using System.Threading;
using pure.utils.debug;

namespace pure.utils.task
{
    public class LoopThread
    {
        private readonly int _sleep;
        private readonly string _name;
        /// <summary>
        /// Stopwatch milliseconds at the last call. It starts at 0, so the first call waits until
        /// _sleep ms have elapsed.
        /// </summary>
        private long _time;
        private bool _stoped;
        private Action _call;
        private Thread _thread;
        private bool _disposed;

        internal LoopThread(string name, int sleep, Action call)
        {
            _sleep = sleep;
            _name = name;
            _call = call;
        }

        internal void Start()
        {
            // Start does nothing while the thread is alive.
            if (_thread != null && _thread.IsAlive) { return; }

            _thread = new Thread(exec)
            {
                Name = _name, IsBackground = true
            };
            _thread.Start();
        }

        private void exec()
        {
            // The action is moved into a local, so the field no longer holds it once the thread
            // runs.
            var call = _call;
            _call = null;

            var watch = new Stopwatch();
            watch.Start();
            while (true)
            {
                if (_stoped) { break; }

                var time = watch.ElapsedMilliseconds;

                // Polls with 1 ms sleeps. For example, with _sleep 100, calls happen at about 100,
                // 200, and so on; if a call takes longer than that, the next one follows
                // immediately.
                if (time - _time < _sleep) { Thread.Sleep(1); }
                else
                {
                    _time = time;
                    try
                    {
                        call();
                    }
                    catch (Exception e)
                    {
                        GlobalLogger.Error(e);
                    }
                }
            }

            _thread = null;
        }

        private void do_dispose()
        {
            if (_disposed) { return; }

            _disposed = true;
            // Read at the top of the loop, so a call already in progress finishes before the
            // thread exits.
            _stoped = true;
            _thread = null;
        }

        ~LoopThread()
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
