/*
 * Drives every registered tween once per ticker tick. The static constructor registers one
 * instance with the ticker center. Each Tick records the frame delta and current time, then runs
 * the shared update list under a lock that also guards Add, Remove and Clear.
 */
using System.Collections.Generic;
using pure.ticker;
using UnityEngine;

namespace pure.utils.tween
{
    /// <summary>
    /// 缓动管理器
    /// </summary>
    public class TweenManager : ITicker
    {
        /// <summary>
        /// Shared lock object, so Add, Remove and Clear cannot interleave with an update pass.
        /// </summary>
        static readonly object m_root;

        static readonly Heap m_heap;

        static double prev;

        static TweenManager()
        {
            m_root = new object();
            m_heap = new Heap();

            ticker.TickerCenter.Add(new TweenManager());
        }

        internal static float delta { get; private set; } = 0;
        internal static double currentTime { get; private set; } = 0;


        public static void Clear()
        {
            lock (m_root)
            {
                m_heap.Clear();
            }
        }

        /// <summary>
        /// 添加一个 tween 到管理器
        /// </summary>
        /// <param name="tween"></param>
        public static void Add(ITweenUpdatable tween)
        {
            lock (m_root)
            {
                m_heap.Add(tween);
            }
        }

        /// <summary>
        /// 从管理器移除 tween
        /// </summary>
        /// <param name="tween"></param>
        public static void Remove(ITweenUpdatable tween)
        {
            lock (m_root)
            {
                m_heap.Remove(tween);
            }
        }

        public void Tick(double time)
        {
            // On the first tick prev is seeded with the current time, so the first delta is zero
            // rather than the whole clock value.
            if (prev <= 0)
            {
                prev = time;
            }

            if (currentTime <= 0)
            {
                currentTime = time;
            }

            // Ticks at 10.0 and then 10.016 give a delta of 0.016; both values are set before the
            // pass, so anything reading them during it sees this frame's values.
            delta = (float)(time - prev);
            currentTime = time;
            prev = time;
            lock (m_root)
            {
                m_heap.Execute(time);
            }
        }

        class Heap : UpdateList<ITweenUpdatable, double>
        {
            protected override void OnExecute(IList<ITweenUpdatable> queue, double now)
            {
                // The count is read once, so entries added during a pass wait for the next tick; a
                // dispose or clear stops the pass, and null slots are skipped.
                for (int i = 0, n = queue.Count; i < n; ++i)
                {
                    if (this.disposed || this.clearing)
                        break;
                    if (queue[i] != null)
                        queue[i].Update();
                }
            }
        }
    }
}
