// Stand-in for the Unity engine: StateMachineBehaviour, AnimatorStateInfo and AnimatorOverrideController
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly System.Collections.Generic.Dictionary<string, AnimationClip> m_Clips = new System.Collections.Generic.Dictionary<string, AnimationClip>();

        public AnimationClip this[string name]
        {
            get { return m_Clips.TryGetValue(name, out var c) ? c : null; }
            set { m_Clips[name] = value; }
        }
    }
}
