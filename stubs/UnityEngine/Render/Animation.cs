// Stand-in for the Unity engine: legacy Animation, AnimationState and AnimationClip (states keep time from Time.time, no posing)
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public class AnimationClip : Object
    {
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get; set; }
    }

    public class AnimationState
    {
        float m_Time;
        float m_Start;
        bool m_Enabled;

        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float speed { get; set; } = 1f;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Time = time;
                m_Start = Time.time;
                m_Enabled = value;
            }
        }

        public float time
        {
            get { return m_Enabled ? m_Time + (Time.time - m_Start) * speed : m_Time; }
            set
            {
                m_Time = value;
                m_Start = Time.time;
            }
        }

        public float length
        {
            get { return clip ? clip.length : 0f; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 1f; }
            set { time = value * length; }
        }

        public static implicit operator bool(AnimationState state)
        {
            return state != null;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();
        AnimationClip m_Clip;

        public WrapMode wrapMode { get; set; }

        public AnimationClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                if (value && Find(value) == null)
                    AddClip(value, value.name);
            }
        }

        public bool isPlaying
        {
            get { return m_States.Exists(s => s.enabled && (wrapMode == WrapMode.Loop || s.time < s.length)); }
        }

        AnimationState Find(AnimationClip c)
        {
            return m_States.Find(s => s.clip == c);
        }

        public IEnumerator GetEnumerator()
        {
            return m_States.ToArray().GetEnumerator();
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_States.RemoveAll(s => s.name == newName);
            m_States.Add(new AnimationState { clip = clip, name = newName });
        }

        public void RemoveClip(AnimationClip clip)
        {
            m_States.RemoveAll(s => s.clip == clip);
        }

        public bool Play()
        {
            return Play(PlayMode.StopSameLayer);
        }

        public bool Play(string animation)
        {
            return Play(m_States.Find(s => s.name == animation));
        }

        /// <summary>
        /// mode is ignored, and every other state is stopped whichever value is passed, whereas
        /// Unity's StopSameLayer leaves animations on other layers playing.
        /// </summary>
        public bool Play(PlayMode mode)
        {
            return Play(m_Clip ? Find(m_Clip) : null);
        }

        bool Play(AnimationState state)
        {
            if (state == null)
                return false;
            foreach (var s in m_States)
                if (s != state)
                    s.enabled = false;
            state.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (var s in m_States)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public void Rewind()
        {
            foreach (var s in m_States)
                s.time = 0f;
        }

        /// <summary>
        /// Does nothing here, while in Unity it applies the current state of the animations to the
        /// object.
        /// </summary>
        public void Sample()
        {
        }
    }
}
