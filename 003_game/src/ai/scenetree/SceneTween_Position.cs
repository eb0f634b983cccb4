/*
 * Tweens an entity's local position to a target point, as a scene tree action. OnStart picks the
 * entity and works out the destination: translate itself, or translate added to the current local
 * position when relative is set. It then either moves there at once or plays a Vector3 tween from
 * the current local position. OnUpdate moves the entity to each sample until the tween stops, then
 * snaps to the destination.
 */
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneTween_Position : SceneActBase
    {
        #region ================ SONDATA
        public float duration;
        public TweenWrapMode wrapMode;
        public EaseType easeType;
        public Vector3 translate;
        public bool relative;
        public int loops;
        public bool forHost;

        #endregion

        #region ================ CONTEXT

        /// <summary>
        /// Holds the entity and destination for one run. clear drops the entity, so any later
        /// MoveTo call does nothing.
        /// </summary>
        private class Context : BTContext
        {
            #region ================ EDITABLE

            internal readonly TweenStruct<Vector3> tween = new TweenStruct<Vector3>();
            internal IModelEntity entity;
            internal Vector3 dst;

            /// <summary>
            /// Values go straight to entity.MoveTo. Both the start and the destination are taken
            /// from localPosition.
            /// </summary>
            internal void MoveTo(Vector3 val)
            {
                if (entity != null)
                {
                    entity.MoveTo(val);
                }
            }

            internal void Stop(Vector3 pos)
            {
                MoveTo(pos);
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
            var entity = forHost ? (IModelEntity)SceneCenter.followTarget : input.host;

            // Example: local (1,0,2) with translate (0,0,3) gives (1,0,5) when relative is set.
            // Without relative the entity goes to (0,0,3).
            var val = relative ? entity.localPosition + translate : translate;
            ctx.entity = entity;
            ctx.dst = val;
            ctx.status = CompStatus.RUNING;
            // Near-zero duration or Quick mode moves straight to the destination and completes.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick)
            {
                ctx.Stop(val);
                return;
            }

            // A loops value of -1 is passed as int.MaxValue.
            ctx.tween.SetStartValue(ctx.entity.localPosition)
                .SetEndValue(val)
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
                    ctx.Stop(ctx.dst);
                }
                else
                {
                    // Apply the sample. On STOPPED, land exactly on dst.
                    ctx.MoveTo(ctx.tween.Update(input.now));
                    if (ctx.tween.state == TweenState.STOPPED)
                    {
                        ctx.Stop(ctx.dst);
                    }
                }
            }
            // Only RUNING reports Running; any other status reports Success.
            return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        /// <summary>
        /// Pause and resume only freeze and restart the tween clock.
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
