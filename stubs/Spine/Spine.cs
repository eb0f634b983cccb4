// Stand-in for the Spine animation runtime: AnimationState with tracks and Complete events, SkeletonGraphic (no skeleton data, so every animation lasts zero seconds)
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        public string AnimationName { get; internal set; }
        public bool Loop { get; internal set; }
        public float MixDuration { get; set; }
        internal int m_Loops;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        readonly Dictionary<int, TrackEntry> m_Tracks = new Dictionary<int, TrackEntry>();

        public event TrackEntryDelegate Complete;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var e = new TrackEntry { TrackIndex = trackIndex, AnimationName = animationName, Loop = loop };
            m_Tracks[trackIndex] = e;
            return e;
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            var e = SetAnimation(trackIndex, "<empty>", false);
            e.MixDuration = mixDuration;
            return e;
        }

        /// <summary>
        /// The delta is ignored here: each call fires Complete for every looping non-empty track,
        /// others once, where Spine advances track time by delta.
        /// </summary>
        public void Update(float delta)
        {
            foreach (var e in new List<TrackEntry>(m_Tracks.Values))
            {
                if (e.AnimationName == "<empty>")
                    continue;
                int loops = e.m_Loops + 1;
                if (loops > e.m_Loops && (e.Loop || e.m_Loops == 0))
                {
                    e.m_Loops = loops;
                    Complete?.Invoke(e);
                }
            }
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic
    {
        AnimationState m_State;

        public float timeScale { get; set; } = 1f;

        public AnimationState AnimationState
        {
            get { return m_State ?? (m_State = new AnimationState()); }
        }

        void Update()
        {
            AnimationState.Update(Time.deltaTime * timeScale);
        }
    }
}
