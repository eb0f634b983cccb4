// Stand-in for the Unity engine: coroutines and the yield instructions they wait on
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;
        int m_resumeFrame;
        float m_resumeTime;
        internal bool m_done;
        internal string m_name;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            m_done = true;
            m_owner.m_coroutines.Remove(this);
        }

        /// <summary>
        /// Unlike Unity, a WaitForFixedUpdate is tied to no physics step here. It falls through to
        /// the frame-count check and resumes in the next frame's Update phase, just as a yielded
        /// null would.
        /// </summary>
        bool Ready(EngineLoop.Phase phase)
        {
            if (phase == EngineLoop.Phase.Start)
                return true;
            if (m_wait is WaitForEndOfFrame)
                return phase == EngineLoop.Phase.EndOfFrame;
            if (phase != EngineLoop.Phase.Update)
                return false;
            if (m_wait is WaitForSeconds)
                return Time.time >= m_resumeTime;
            if (m_wait is Coroutine c)
                return c.m_done;
            if (m_wait is AsyncOperation a)
                return a.isDone;
            return Time.frameCount >= m_resumeFrame;
        }

        internal void Step(EngineLoop.Phase phase)
        {
            if (m_done)
                return;
            if (m_owner == null)
            {
                Stop();
                return;
            }
            if (!Ready(phase))
                return;
            while (true)
            {
                var top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_done)
                    return;
                if (!more)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator inner)
                {
                    m_stack.Push(inner);
                    continue;
                }
                m_wait = y;
                m_resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds s)
                    m_resumeTime = Time.time + s.m_Seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_isDone;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress { get; internal set; }

        internal void Complete()
        {
            progress = 1f;
            m_isDone = true;
        }
    }
}
