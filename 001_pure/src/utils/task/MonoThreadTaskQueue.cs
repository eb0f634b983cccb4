/*
 * Feeds one shared FIFO queue to a pool of background threads. AddTask enqueues under _locker and
 * signals an AutoResetEvent. Each worker dequeues under the same lock, runs the task outside it,
 * and waits on the event only when it finds the queue empty. Work starts the threads at once,
 * because each worker launches its thread in its constructor. Stop sets the flag and signals, and
 * every exiting worker signals again so the wake-up reaches the others one by one.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine;

namespace pure.utils.task
{
    internal class MonoThreadTaskQueue : MonoThreadPool
    {
        private object _locker = new object();

        /// <summary>
        /// Each Set releases one waiting thread, or stays set until the next WaitOne if no thread
        /// waits, so a task added just before a worker waits is not missed.
        /// </summary>
        private readonly AutoResetEvent _condition = new AutoResetEvent(false);

        private readonly Queue<IThreadTask> _queue = new Queue<IThreadTask>();

        private List<task_worker> _workers = new List<task_worker>();


        private bool _stoped;

        protected override void Stop()
        {
            lock (_locker)
            {
                _stoped = true;
            }

            _condition.Set();
        }

        internal override void AddTask(IThreadTask t)
        {
            lock (_locker)
            {
                _queue.Enqueue(t);
            }

            _condition.Set();
        }


        internal override int countTasks
        {
            get
            {
                // Queued tasks plus one for every worker that is inside a task call.
                int cnt = _queue.Count;
                foreach (var worker in _workers)
                {
                    if (worker.running)
                    {
                        cnt++;
                    }
                }

                return cnt;
            }
        }

        internal override string GetStatus()
        {
            _sb.Clear();
            _sb.AppendFormat("total : {0} \r\n", countTasks.ToString());
            foreach (var worker in _workers)
            {
                _sb.AppendFormat("thread [{0}], {1} \r\n", worker.id, worker.task);
            }

            return _sb.ToString();
        }

        internal override void Work(int cnt)
        {
            for (int i = 0; i < cnt; i++)
            {
                _workers.Add(new task_worker(this, i));
            }
        }

        private readonly StringBuilder _sb = new StringBuilder();

        private class task_worker
        {
            private MonoThreadTaskQueue _queue;
            internal bool running;
            internal readonly int id;
            internal IThreadTask task;
            private Thread _thread;

            internal task_worker(MonoThreadTaskQueue b, int idx)
            {
                id = idx;
                _queue = b;
                this._thread = new Thread(this.run)
                {
                    Name = string.Format("_background_thread_{0}__", id),
                    IsBackground = true
                };
                _thread.Start();
            }

            private void run()
            {
                while (true)
                {
                    if (!_queue || _queue._stoped)
                    {
                        break;
                    }

                    // Cleared on each pass, so a worker waiting on the event shows no task in
                    // GetStatus.
                    task = null;

                    lock (_queue._locker)
                    {
                        if (_queue._queue.Count > 0)
                        {
                            this.task = _queue._queue.Dequeue();
                        }
                    }

                    if (this.task != null)
                    {
                        // Lets countTasks count a task after it has left the queue.
                        running = true;
                        try
                        {
                            task.Call();
                        }
                        catch (System.Exception e)
                        {
                            UnityEngine.Debug.LogException(e);
                        }
                        running = false;
                    }
                    else
                    {
                        // Several AddTask signals can merge into one, but a busy worker loops back
                        // to the queue without waiting, so all queued tasks still drain.
                        _queue._condition.WaitOne();
                    }
                }

                // Pass the wake-up on so the next waiting worker also sees _stoped and exits.
                _queue._condition.Set();
                this._thread = null;
            }
        }
    }
}
