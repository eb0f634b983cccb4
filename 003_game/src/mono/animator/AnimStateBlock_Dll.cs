/*
 * Counts blocking animator states in a shared integer parameter. Each state with this behaviour
 * increments it once on enter and decrements it once, when it passes exitTime or exits, and the
 * count never drops below zero.
 */
using pure.utils.animation;
using UnityEngine;

namespace game.mono.animator
{
    public abstract class AnimStateBlock_Dll : StateMachineBehaviour
    {
        public bool fixDuration;
        /// <summary>
        /// A negative exitTime turns off the early release and leaves it to state exit.
        /// </summary>
        [Range(-1, 1)] public float exitTime = 0.95f;
        private bool _blocked;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!_blocked)
            {
                var layer = animator.GetInteger(AnimatorType.Block) + 1;
                animator.SetInteger(AnimatorType.Block, layer);
            }
            _blocked = true;
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (exitTime < 0)
                return;

            // With fixDuration, progress is in seconds, so exitTime is compared with elapsed
            // seconds; a 2 s state at normalizedTime 0.5 gives 1.0.
            var progress = fixDuration ? stateInfo.length * stateInfo.normalizedTime : stateInfo.normalizedTime;
            if (progress > exitTime)
            {
                reduct_block(animator);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            reduct_block(animator);
        }

        private void reduct_block(Animator animator)
        {
            if (_blocked)
            {
                var layer = animator.GetInteger(AnimatorType.Block) - 1;
                if (layer < 0) layer = 0;
                animator.SetInteger(AnimatorType.Block, layer);
                _blocked = false;
            }
        }
    }
}
