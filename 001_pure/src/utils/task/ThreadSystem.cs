using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Debug = pure.utils.debug.GlobalLogger;
using pure.utils.debug;
using UnityEngine;
#if NETFX_CORE
#endif

namespace pure.utils.task
{
    public static class ThreadSystem
    {
        private const int MIN_THREADS = 1;
        private const int MAX_THREADS = 2;
        private static long thread_idx;
        public static ThreadPoolType poolType = ThreadPoolType.Queue;

        public static bool isRunning { get; internal set; }

        private static void release_index()
        {
            Interlocked.Decrement(ref thread_idx);
        }

        private static IThreadTask multi_thread_task(IThreadTask task)
        {
            Interlocked.Increment(ref thread_idx);
            if (s_pool)
            {
                s_pool.AddTask(task);
            }
            else
            {                
                ThreadPool.QueueUserWorkItem(run_action, task);
            }
            return task;
        }


        private class Runner : IThreadTask
        {
            private static readonly pure.utils.memory.ObjectPool<Runner> pool = new pure.utils.memory.ObjectPool<Runner>();
            private Action _action;
            private bool _require_host;
            private UnityEngine.Object _host;
            private bool _from_pool;

            internal static Runner Get(Action action, UnityEngine.Object obj = null)
            {
                var r = pool.Get();
                r._from_pool = true;
                r._action = action;
                r._host = obj;
                r._require_host = obj;

                return r;
            }

            internal static Runner NewInstance(Action action, UnityEngine.Object obj = null)
            {
                return new Runner() { _from_pool = false, _action = action, _host = obj, _require_host = obj };
            }

            private void release()
            {
                if (!_from_pool) return;
                _action = null;
                _host = null;
                pool.Release(this);
            }

            void IThreadTask.Call()
            {
                try
                {
                    if (!_require_host || _host) { _action(); }
                }
                catch (Exception e)
                {
                    var t = Thread.CurrentThread;
                    Debug.Error($"thread:{t.Name} error\r\n{e}");
                }
                finally
                {
                    release_index();
                    release();
                }
            }

            public override string ToString()
            {
                return $"{_action}()";
            }
        }

        private class Runner<T> : IThreadTask
        {
            private static readonly pure.utils.memory.ObjectPool<Runner<T>> pool = new pure.utils.memory.ObjectPool<Runner<T>>();
            private Action<T> _action;
            private bool _require_host;
            private UnityEngine.Object _host;
            private T _arg;

            internal static Runner<T> Get(Action<T> action, T arg0, UnityEngine.Object obj = null)
            {
                var r = pool.Get();
                r._action = action;
                r._arg = arg0;
                r._host = obj;
                r._require_host = obj;

                return r;
            }

            private void release()
            {
                _arg = default(T);
                _action = null;
                _host = null;
                pool.Release(this);
            }

            void IThreadTask.Call()
            {
                try
                {
                    if (!_require_host || _host) { _action(_arg); }
                }
                catch (Exception e)
                {
                    var t = Thread.CurrentThread;
                    Debug.Error($"thread:{t.Name} error\r\n{e}");
                }
                finally
                {
                    release_index();
                    release();
                }
            }

            public override string ToString()
            {
                return $"{_action}({_arg})";
            }
        }

        private class Runner<T0, T1> : IThreadTask
        {
            private static readonly pure.utils.memory.ObjectPool<Runner<T0, T1>> pool = new pure.utils.memory.ObjectPool<Runner<T0, T1>>();
            private Action<T0, T1> _action;
            private bool _require_host;
            private UnityEngine.Object _host;
            private T0 _arg0;
            private T1 _arg1;
            private bool _from_pool;

            internal static Runner<T0, T1> NewInstance(Action<T0, T1> action, T0 arg0, T1 arg1,
                UnityEngine.Object obj = null)
            {
                return new Runner<T0, T1>() { _from_pool = false, _action = action, _arg0 = arg0, _arg1 = arg1, _host = obj, _require_host = obj };
            }

            internal static Runner<T0, T1> Get(Action<T0, T1> action, T0 arg0, T1 arg1,
                UnityEngine.Object obj = null)
            {
                var r = pool.Get();
                r._from_pool = true;
                r._action = action;
                r._arg0 = arg0;
                r._arg1 = arg1;
                r._host = obj;
                r._require_host = obj;

                return r;
            }

            private void release()
            {
                if (!_from_pool) return;
                _arg0 = default(T0);
                _arg1 = default(T1);
                _action = null;
                _host = null;
                pool.Release(this);
            }

            void IThreadTask.Call()
            {
                try
                {
                    if (!_require_host || _host) { _action(_arg0, _arg1); }
                }
                catch (Exception e)
                {
                    var t = Thread.CurrentThread;
                    Debug.Error($"thread:{t.Name} error\r\n{e}");
                }
                finally
                {
                    release_index();
                    release();
                }
            }

            public override string ToString()
            {
                return $"{_action}({_arg0}, {_arg1})";
            }
        }

        private class Runner<T0, T1, T2> : IThreadTask
        {
            private static readonly pure.utils.memory.ObjectPool<Runner<T0, T1, T2>> pool = new pure.utils.memory.ObjectPool<Runner<T0, T1, T2>>();
            private Action<T0, T1, T2> _action;
            private bool _require_host;
            private UnityEngine.Object _host;
            private T0 _arg0;
            private T1 _arg1;
            private T2 _arg2;
            private bool _from_pool;

            internal static Runner<T0, T1, T2> NewInstance(Action<T0, T1, T2> action, T0 arg0,
                T1 arg1, T2 arg2, UnityEngine.Object obj = null)
            {
                return new Runner<T0, T1, T2>() { _from_pool = false, _action = action, _arg0 = arg0, _arg1 = arg1, _arg2 = arg2, _host = obj, _require_host = obj };
            }

            internal static Runner<T0, T1, T2> Get(Action<T0, T1, T2> action, T0 arg0,
                T1 arg1, T2 arg2, UnityEngine.Object obj = null)
            {
                var r = pool.Get();
                r._from_pool = true;
                r._action = action;
                r._arg0 = arg0;
                r._arg1 = arg1;
                r._arg2 = arg2;
                r._host = obj;
                r._require_host = obj;

                return r;
            }

            private void release()
            {
                if (!_from_pool) return;
                _arg0 = default(T0);
                _arg1 = default(T1);
                _arg2 = default(T2);
                _action = null;
                _host = null;
                pool.Release(this);
            }

            void IThreadTask.Call()
            {
                try
                {
                    if (!_require_host || _host) { _action(_arg0, _arg1, _arg2); }
                }
                catch (Exception e)
                {
                    var t = Thread.CurrentThread;
                    Debug.Error($"thread:{t.Name} error\r\n{e}");
                }
                finally
                {
                    release_index();
                    release();
                }
            }

            public override string ToString()
            {
                return $"{_action}({_arg0}, {_arg1}, {_arg2})";
            }
        }

        private class Runner<T0, T1, T2, T3> : IThreadTask
        {
            private static readonly pure.utils.memory.ObjectPool<Runner<T0, T1, T2, T3>> pool = new pure.utils.memory.ObjectPool<Runner<T0, T1, T2, T3>>();
            private Action<T0, T1, T2, T3> _action;
            private bool _require_host;
            private UnityEngine.Object _host;
            private T0 _arg0;
            private T1 _arg1;
            private T2 _arg2;
            private T3 _arg3;
            private bool _from_pool;

            internal static Runner<T0, T1, T2, T3> NewInstance(Action<T0, T1, T2, T3> action, T0 arg0,
                T1 arg1, T2 arg2, T3 arg3, UnityEngine.Object obj = null)
            {
                return new Runner<T0, T1, T2, T3>() { _from_pool = false, _action = action, _arg0 = arg0, _arg1 = arg1, _arg2 = arg2, _arg3 = arg3, _host = obj, _require_host = obj };
            }

            internal static Runner<T0, T1, T2, T3> Get(Action<T0, T1, T2, T3> action, T0 arg0,
                T1 arg1, T2 arg2, T3 arg3, UnityEngine.Object obj = null)
            {
                var r = pool.Get();
                r._from_pool = true;
                r._action = action;
                r._arg0 = arg0;
                r._arg1 = arg1;
                r._arg2 = arg2;
                r._arg3 = arg3;
                r._host = obj;
                r._require_host = obj;

                return r;
            }

            private void release()
            {
                if (!_from_pool) return;
                _arg0 = default(T0);
                _arg1 = default(T1);
                _arg2 = default(T2);
                _arg3 = default(T3);
                _action = null;
                _host = null;
                pool.Release(this);
            }

            void IThreadTask.Call()
            {
                try
                {
                    if (!_require_host || _host) { _action(_arg0, _arg1, _arg2, _arg3); }
                }
                catch (Exception e)
                {
                    var t = Thread.CurrentThread;
                    Debug.Error($"thread:{t.Name} error\r\n{e}");
                }
                finally
                {
                    release_index();
                    release();
                }
            }

            public override string ToString()
            {
                return $"{_action}({_arg0}, {_arg1}, {_arg2}, {_arg3})";
            }
        }

        public static void Run(Action action)
        {
            add_task(Runner.Get(action));
        }

        public static void RunClean(Action action)
        {
            add_task(Runner.NewInstance(action));
        }

        public static void Run(UnityEngine.Object obj, Action action)
        {
            add_task(Runner.Get(action, obj));
        }

        public static void Run<T>(Action<T> action, T arg)
        {
            add_task(Runner<T>.Get(action, arg));
        }

        public static void Run<T>(UnityEngine.Object h, Action<T> action, T arg)
        {
            add_task(Runner<T>.Get(action, arg, h));
        }

        public static IThreadTask Run<T0, T1>(Action<T0, T1> action, T0 arg0, T1 arg1)
        {
            return add_task(Runner<T0, T1>.NewInstance(action, arg0, arg1));
        }

        public static void Run<T0, T1>(UnityEngine.Object h, Action<T0, T1> action,
            T0 arg0, T1 arg1)
        {
            add_task(Runner<T0, T1>.Get(action, arg0, arg1, h));
        }

        public static void Run<T0, T1, T2>(Action<T0, T1, T2> action, T0 arg0, T1 arg1, T2 arg2)
        {
            add_task(Runner<T0, T1, T2>.Get(action, arg0, arg1, arg2));
        }

        public static IThreadTask Run<T0, T1, T2>(UnityEngine.Object h, Action<T0, T1, T2> action, T0 arg0,
            T1 arg1, T2 arg2)
        {
            return add_task(Runner<T0, T1, T2>.NewInstance(action, arg0, arg1, arg2, h));
        }

        public static IThreadTask Run<T0, T1, T2, T3>(Action<T0, T1, T2, T3> action, T0 arg0, T1 arg1,
            T2 arg2, T3 arg3)
        {
            return add_task(Runner<T0, T1, T2, T3>.NewInstance(action, arg0, arg1, arg2, arg3));
        }

        public static IThreadTask Run<T0, T1, T2, T3>(UnityEngine.Object h, Action<T0, T1, T2, T3> action,
            T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            return add_task(Runner<T0, T1, T2, T3>.NewInstance(action, arg0, arg1, arg2, arg3, h));
        }
        const string MAIN_THREAD = "main";
        private static readonly Thread main_thread;

        static ThreadSystem()
        {
            main_thread = Thread.CurrentThread;
            MainThreadContext = SynchronizationContext.Current;
            if (main_thread.Name != MAIN_THREAD) { main_thread.Name = MAIN_THREAD; }
            ThreadPool.SetMinThreads(MIN_THREADS, MIN_THREADS);
            ThreadPool.SetMaxThreads(MAX_THREADS, MAX_THREADS);

            if (UnityEngine.Application.isPlaying)
            {
                s_pool = memory.GameObjectUtils.longLiveObject.AddComponent<MonoThreadTaskArray>();

                s_pool.Work(THREAD_COUNT);

                isRunning = true;
            }
        }

        public static string GetRunningStatus()
        {
            if(!s_pool) return "null pool";
            return s_pool.GetStatus();
        }

        private static IThreadTask single_thread_task(IThreadTask task)
        {
            task.Call();
            return task;
        }
        public static bool isMainThread => Thread.CurrentThread == main_thread;

        private const int THREAD_COUNT = 7;
        public static readonly SynchronizationContext MainThreadContext;
        public static readonly SynchronizationContext Background = new SynchronizationContext();
        private static MonoThreadPool s_pool;

        public static int countTask => (int)thread_idx;
        private static IThreadTask add_task(IThreadTask task)
        {
          return  multi_thread_task(task);

        }

        private static void run_action(object action)
        {
            var a = (IThreadTask)action;
            try
            {
                a.Call();
            }
            catch (Exception e)
            {
                Debug.Error(e);
            }
        }
    }
}
