/*
 * Fades the volume of an AudioSource, found by instance id, from its current value to a target
 * with an optionally looping tween. OnStart sets up and plays the Context's tween. OnUpdate
 * samples it every tick and writes the volume until the tween completes, then sets the exact
 * target. OnPause and OnResume hold and continue the tween on the tree's clock. Offline mode or a
 * near-zero duration jumps straight to the target.
 */
using pure.behavior;
using pure.database.tree;
using pure.utils.memory;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SoundVolumn : SceneActBase
    {
        public int sound;
        public TweenWrapMode wrapMode;
        public EaseType easeType;
        /// <summary>
        /// Target volume; Stop always writes it at the end, even if the tween's last sample differs
        /// from it.
        /// </summary>
        public float volumn;
        /// <summary>
        /// -1 maps to int.MaxValue loops, which keeps the fade going for as long as the action
        /// stays active.
        /// </summary>
        public int loops;
        public float duration;


        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            var source = sound.InstanceIdToObject<AudioSource>();
            if (!source) {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            ctx.status = CompStatus.RUNING;
            ctx.source = source;
            // A zero or tiny duration gets no tween: duration 0 sets the volume to volumn in
            // OnStart, and the first update returns Success.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick) {
                ctx.Stop(volumn);
                return;
            }

            // The start value is read at this moment, so a second run fades from wherever the
            // previous run left the volume.
            ctx.tween.SetStartValue(source.volume)
                    .SetEndValue(volumn)
                    .SetDuration(duration)
                    .SetEaseType(easeType)
                    .SetLoopCount(loops == -1 ? int.MaxValue : loops)
                    .SetLoopType(wrapMode)
                    .Play(input.now);
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING) {
                if (input.mode == ProcessMode.Quick) {
                    ctx.Stop(volumn);
                } else {
                    // The volume is written before the completion check so the last sample is
                    // applied, and Stop then replaces it with the exact target.
                    ctx.SetVolumn(ctx.tween.Update(input.now));
                    if (ctx.tween.state == TweenState.STOPPED) {
                        ctx.Stop(volumn);
                    }
                }
            }
            return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        protected override void OnPause(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.tween != null) {
                ctx.tween.Pause();
            }
        }

        protected override void OnResume(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.tween != null) {
                ctx.tween.Resume(input.now);
            }
        }

        private class Context : BTContext
        {
            /// <summary>
            /// Readonly and reused: Reset clears it between runs instead of allocating a new tween.
            /// </summary>
            internal readonly TweenStruct<float> tween = new TweenStruct<float>();
            internal AudioSource source;

            internal void SetVolumn(float val)
            {
                if(source!=null) {
                    source.volume = val;
                }
            }

            internal void Stop(float val)
            {
                SetVolumn(val);
                // Dropping the source reference makes any later SetVolumn call do nothing.
                clear();
                status = CompStatus.COMPLETE;
            }

            private void clear()
            {
                tween.Reset();
                source = null;
            }

            protected override void Clean()
            {
                base.Clean();
                clear();
            }
        }
    }

}
