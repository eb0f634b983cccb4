/*
 * Queues log units for each display area and advances them on every tick. LogPool holds the queue,
 * the area's root, its canvas and that canvas's camera. LogPool_Time starts queued units spaced by
 * an interval and lets several run together, while LogPool_One runs a single unit at a time. Each
 * unit gets Start, then repeated MoveNext calls until it returns false, and Stop when the pool is
 * cleared.
 */
namespace game.ui
{
    using System.Collections.Generic;
    using pure.database;
    using pure.ticker;
    using UnityEngine;

    public abstract class LogPool
    {
        public int id { get; }

        public RectTransform transform { get; }

        public Canvas canvas { get; }

        public Camera camera { get; }

        protected RepeatQueue<LogUnit> units { get; }

        protected double prevtime { get; set; }

        protected float interval { get; }

        protected LogPool(int key, RectTransform root, float inter, int max)
        {
            transform = root;
            id = key;
            canvas = root.GetComponentInParent<Canvas>();
            camera = canvas.worldCamera;

            // A non-positive capacity becomes 100.
            max = max <= 0 ? 100 : max;
            units = new RepeatQueue<LogUnit>(max);

            interval = inter;
        }

        public void RemovePanel(string panel, object arg)
        {
            // Only units still waiting in the queue can match, since started units have already
            // been dequeued.
            units.Remove<Log_Panel>(o => o.Equals(panel, arg));
        }

        public abstract void Add(LogUnit u);
        internal abstract void OnTick(double now);
        internal abstract void Clear();
    }

    //按时间间隔来显示, 相同信息不重复添加
    public class LogPool_Time : LogPool
    {
        public LogPool_Time(int key, RectTransform root, float interval, int max) : base(key, root, interval, max)
        {
        }

        public override void Add(LogUnit u)
        {
            // Duplicates are checked against waiting units only, so an equal message that is
            // already running can be queued again.
            foreach (var logUnit in units)
            {
                if (logUnit.SameTo(u)) return;
            }

            units.Enqueue(u);
            OnTick(SystemTime.GetTime());
        }

        private readonly List<LogUnit> _running = new List<LogUnit>();

        internal override void OnTick(double now)
        {
            if (units.Count == 0 && _running.Count == 0) return;

            // At most one unit starts per tick, and only after more than interval has passed since
            // the last start. For example, with interval 0.5 and the last start at 10.0, a tick at
            // 10.4 starts nothing and a tick at 10.6 starts the next unit.
            if (now - prevtime > interval)
            {
                prevtime = now;
                if (units.Count > 0)
                {
                    var o = units.Dequeue();
                    _running.Add(o);
                    o.Start();
                }
            }

            // Iterating backwards lets RemoveAt drop finished units without skipping the next one.
            // A unit started above is also advanced in this same tick.
            for (var i = _running.Count - 1; i >= 0; i--)
            {
                if (_running[i].MoveNext() == false)
                {
                    _running.RemoveAt(i);
                }
            }
        }

        internal override void Clear()
        {
            units.Clear();
            // Resetting prevtime lets the first unit added after a clear start at once.
            prevtime = 0;

            for (var i = _running.Count - 1; i >= 0; --i)
            {
                _running[i].Stop();
            }

            _running.Clear();
        }
    }

    //一个一个的显示
    public class LogPool_One : LogPool
    {
        public LogPool_One(int key, RectTransform root, float interval, int max) : base(key, root, interval, max)
        {
        }

        public override void Add(LogUnit u)
        {
            units.Enqueue(u);
            OnTick(SystemTime.GetTime());
        }

        private LogUnit _current;

        internal override void OnTick(double now)
        {
            if (_current != null) //等待下一个
            {
                if (_current.MoveNext() == false)
                {
                    _current = null;
                    // The gap before the next unit is measured from when the previous one
                    // finished, not when it started.
                    prevtime = now;
                }
            }

            if (_current == null) //开始下一个
            {
                if (now - prevtime >= interval && units.Count > 0)
                {
                    _current = units.Dequeue();
                    _current.Start();
                }
            }
        }

        internal override void Clear()
        {
            units.Clear();

            if (_current != null)
            {
                _current.Stop();
                _current = null;
            }

            prevtime = 0;
        }
    }
}
