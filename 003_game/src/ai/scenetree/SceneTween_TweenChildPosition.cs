/*
 * Tweens the position of a named child of the host's model renderer, as a scene tree action.
 * OnStart finds the child by part name and sets its updateLocked flag. It then either sets the end
 * position at once or plays a single Vector3 tween from the child's current position. OnUpdate
 * writes each sample through SetPosition until the tween stops. Unlike the other tweens here, it
 * always acts on the host and sets no loop count or wrap mode.
 */
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.utils.debug;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneTween_TweenChildPosition : SceneActBase
    {
        #region ================ SONDATA

        public string part;
        public float duration;
        public EaseType easeType;
        public Vector3 translate;
        public bool relative;

        #endregion
        
        #region ================ CONTEXT

        /// <summary>
        /// Holds the child being moved and its end position. clear drops the child, so any later
        /// MoveTo call does nothing.
        /// </summary>
        private class Context : BTContext
        {
            #region ================ EDITABLE

            internal readonly TweenStruct<Vector3> tween = new TweenStruct<Vector3>();
            internal IChildRenderer target;
            internal Vector3 dst;

            internal void MoveTo(Vector3 val)
            {
                if (target != null)
                {
                  
                   target.SetPosition(val);
                }
            }

            internal void Stop(Vector3 v)
            {
                MoveTo(v);
                clear();
                status = CompStatus.COMPLETE;
            }

            void clear()
            {
                tween.Reset();
                target = null;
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
            IModelEntity entity = input.host;

            // The child is null when the host has no IModelRenderer attached or has no child named
            // part. Both cases log the error and fail.
            var child = entity.GetAttach<IModelRenderer>()?.GetChildByName(part);
            if (child == null)
            {
                GlobalLogger.Error($"{entity.name} modelRenderer lost");
                ctx.status = CompStatus.FAILURE;
                return;
            }

            // The flag is set before any position is written, including on the snap path below.
            child.updateLocked = true;

            var from = child.GetPosition();
            // Example: a child at (0,1,0) with translate (0,0.5,0) ends at (0,1.5,0) when relative
            // is set, otherwise at (0,0.5,0).
            var val = translate;
            if (relative) val += from;


            ctx.target = child;
            ctx.dst = val;

            // Near-zero duration or Quick mode sets the end position at once and completes.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick)
            {
                ctx.Stop(val);
                return;
            }

            // Only duration and ease are configured. Status is set to RUNING after Play, while the
            // snap path above leaves it COMPLETE.
            ctx.tween.SetStartValue(from)
                .SetEndValue(val)
                .SetDuration(duration)
                .SetEaseType(easeType)
                .Play(input.now);
            
            ctx.status = CompStatus.RUNING;


            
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
                    ctx.MoveTo(ctx.tween.Update(input.now));
                    if (ctx.tween.state == TweenState.STOPPED)
                    {
                        ctx.Stop(ctx.dst);
                    }
                }
            }
            // Only RUNING reports Running; COMPLETE and FAILURE both report Success.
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
