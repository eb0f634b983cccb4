/*
 * Fades the colour of a resolved target from start to end with a TweenStruct, applying each
 * sampled colour through ColorSetJob. OnStart resolves the target and starts the tween, OnUpdate
 * samples it with input.now until it reports Completed, and pause and resume are passed on to the
 * tween. Every finish goes through Context.Stop, which writes the end colour, resets the tween,
 * drops the target and sets Success.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneTween_Color : SceneActBase
    {
        public TargetObject                                    target;
        public Color                                           start;
        public Color                                           end;
        public EaseType                                        easeType;
        public TweenWrapMode                                   wrapMode;
        public int                                             loops;
        public float                                           duration;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            if (!target.TryGet(input.host, out var x))
            {
                context.status = CompStatus.FAILURE;
                pure.utils.debug.GlobalLogger.Error($"No Target find at {target.mode} {target.id}");
                return;
            }
            context.target = x;
            
            context.status = CompStatus.RUNING;
            // A duration at or below 0.0001, or quick mode, skips the tween: the end colour is
            // applied at once and the action is already Success when OnUpdate first runs.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick)
            {
                context.Stop(end);
                return;
            }
            // loops -1 is mapped to int.MaxValue, so the fade repeats for as long as the action
            // keeps running.
            context.tween
                   .SetStartValue(start)
                   .SetEndValue(end)
                   .SetDuration(duration)
                   .SetEaseType(easeType)
                   .SetLoopCount(loops == -1 ? int.MaxValue : loops)
                   .SetLoopType(wrapMode)
                   .Play(input.now);
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                if (input.mode == ProcessMode.Quick)
                {
                    ctx.Stop(end);
                }
                else
                {
                    // The sampled colour is applied before the completion check, and Stop then
                    // writes the end colour itself, so the final colour shown is always end.
                    ctx.SetColor(ctx.tween.Update(input.now));
                    if (ctx.tween.state == TweenState.STOPPED)
                    {
                        ctx.Stop(end);
                    }
                }
            }
            return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        protected override void OnPause(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.tween?.Pause();
        }

        protected override void OnResume(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.tween?.Resume(input.now);
        }
        
        private class Context : BTContext
        {
            /// <summary>
            /// Created once per context and reused: clear resets it rather than replacing it.
            /// </summary>
            internal readonly TweenStruct<Color> tween = new TweenStruct<Color>();
            internal object target;
            internal void SetColor(Color val)
            {
                var job = new ColorSetJob();
                job.Call(target, val);
            }

            internal void Stop(Color color)
            {
                SetColor(color);
                clear();
                status = CompStatus.COMPLETE;
            }

            private void clear()
            {
                tween.Reset();
                target = null;
            }
            protected override void Clean()
            {
                base.Clean();
                clear();
            }
        }
    }
}
