/*
 * Tweens an entity's uniform scale to a fixed value, as a scene tree action. OnStart picks the
 * entity, then either sets the scale at once or plays a float tween from the entity's current
 * scale to scale. OnUpdate writes each sample until the tween stops, and Stop writes the exact end
 * value. Quick mode ends the action on the start call or on the next tick.
 */
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.utils.tween;

namespace game.ai.scenetree
{
    public sealed class SceneTween_Scale : SceneActBase
    {
        #region ================ SONDATA
        public float duration;
        public TweenWrapMode wrapMode;
        public EaseType easeType;
        public float scale;
        public int loops;
        public bool forHost;

        #endregion


        #region ================ CONTEXT

        /// <summary>
        /// Holds the entity being scaled. clear drops it, so any later SetScale call does nothing.
        /// </summary>
        private class Context : BTContext
        {
            #region ================ EDITABLE

            internal readonly TweenStruct<float> tween = new TweenStruct<float>();
            internal IModelEntity entity;

            internal void SetScale(float val)
            {
                if (entity != null)
                {
                    entity.scale = val;
                }
            }

            /// <summary>
            /// Writes the final value before clearing, so the entity lands on scale exactly rather
            /// than on the last sample.
            /// </summary>
            internal void Stop(float val)
            {
                SetScale(val);
                clear();
                status = CompStatus.COMPLETE;
            }

            void clear()
            {
                tween.Reset();
                entity = null;
            }
            #endregion



            #region ================ INHERIT
            protected override void Clean()
            {
                base.Clean();
                clear();
            }
            #endregion
        }

        #endregion
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);

            // With forHost the follow target is cast to IModelEntity.
            IModelEntity entity = forHost ? (IModelEntity)SceneCenter.followTarget : input.host;

            ctx.entity = entity;
            ctx.status = CompStatus.RUNING;
            // Near-zero duration or Quick mode sets the final scale at once and completes.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick)
            {
                ctx.Stop(scale);
                return;
            }

            // The start value is read from the entity now. A loops value of -1 is passed as
            // int.MaxValue.
            ctx.tween.SetStartValue(entity.scale)
                .SetEndValue(scale)
                .SetDuration(duration)
                .SetEaseType(easeType)
                .SetLoopCount(loops == -1 ? int.MaxValue : loops)
                .SetLoopType(wrapMode)
                .Play(input.now);
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);

            if (ctx.status == CompStatus.RUNING)
            {
                if (input.mode == ProcessMode.Quick)
                {
                    // Quick mode during a run snaps to the scale field, because Context keeps no
                    // end value of its own.
                    ctx.Stop(scale);
                }
                else
                {
                    ctx.SetScale(ctx.tween.Update(input.now));
                    if (ctx.tween.state == TweenState.STOPPED)
                    {
                        ctx.Stop(scale);
                    }
                }
            }

            // Only RUNING reports Running; any other status reports Success.
            return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        /// <summary>
        /// Pause and resume only touch the tween clock.
        /// </summary>
        protected override void OnPause(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            ctx.tween?.Pause();
        }

        protected override void OnResume(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            ctx.tween?.Resume(input.now);
        }
    }
}
