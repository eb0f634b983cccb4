using System;
using pure.utils.debug;
using pure.utils.memory;
#if NETFX_CORE
#endif

namespace pure.utils.task
{
    public abstract class AsycTaskCore : IAsyncTask
    {
        public bool printElapseTime { get; set; } = true;
        private readonly string _name;

        protected AsycTaskCore(string n)
        {
            this._name = n;
        }

        protected AsycTaskCore() : this(string.Empty)
        {
        }

        protected void StartWatch()
        {
        }

        protected void StopWatch()
        {
        }

        public bool complete { get; protected set; }
        public abstract void RunAsync();

        public abstract void Run();
    }
    

    public class AysnTask : AsycTaskCore
    {
        private readonly Action _action;

        public AysnTask(Action a, string name) : base(name)
        {
            this._action = a;
        }

        public AysnTask(Action a) : base(string.Empty)
        {
            this._action = a;
        }

        public override void RunAsync()
        {
            StartWatch();
            ThreadSystem.Run(run_code);
        }

        public override void Run()
        {
            StartWatch();
            _action();
            StopWatch();

            complete = true;
        }

        private void run_code()
        {
            _action();
            complete = true;
            StopWatch();
        }
    }

    public class AysnTask<T> : AsycTaskCore
    {
        private readonly Action<T> _action;
        private readonly T _arg;

        public AysnTask(Action<T> a, T arg, string name) : base(name)
        {
            _arg = arg;
            this._action = a;
        }

        public AysnTask(Action<T> a, T arg) : this(a, arg, string.Empty)
        {
        }

        public override void RunAsync()
        {
            StartWatch();
            ThreadSystem.Run(run_code);
        }

        public override void Run()
        {
            StartWatch();
            _action(_arg);
            StopWatch();
            complete = true;
        }

        private void run_code()
        {
            _action(_arg);
            StopWatch();
            complete = true;
        }
    }

    public class AsynTaskQueue : AsycTaskCore
    {
        private RecycleList<IAsyncTask> _list = new RecycleList<IAsyncTask>();
        public AsynTaskQueue(string name) : base(name)
        {
        }

        public AsynTaskQueue() : base(string.Empty)
        {
        }

        public AsynTaskQueue(System.Collections.Generic.IEnumerable<IAsyncTask> set) : base(string.Empty)
        {
            _list.AddRange(set);
        }

        public AsynTaskQueue(System.Collections.Generic.IEnumerable<IAsyncTask> set, string name) : base(name)
        {
            _list.AddRange(set);
        }

        public void Add(IAsyncTask a)
        {
            _list.Add(a);
            a.printElapseTime=printElapseTime;
        }

        public override void RunAsync()
        {
            StartWatch();
            ThreadSystem.Run(run_code);
        }

        public override void Run()
        {
            StartWatch();
            execute();
            StopWatch();
        }

        private void execute()
        {
            for (int i = 0; i < _list.Count; i++) { _list[i].Run(); }

            _list.Dispose();
            complete = true;
        }

        private void run_code()
        {
            execute();
            StopWatch();
        }

        public float progress
        {
            get
            {
                if (complete) { return 1f; }
                var s = 0;
                for (var i = 0; i < _list.Count; i++) { if (_list[i].complete) { s++; } }

                var count = _list.Count;
                return count == 0 ? 0f : (float)s / count;
            }
        }
    }
}
