/*
 * Moves a resolved object from one resolved point to another over time, as a scene tree action.
 * OnStart resolves srcObj as the object to move and dstObj as the destination, each against the
 * tree host. It adds the offsets, then either places the mover at the destination or plays a
 * Vector3 tween between the two points. OnUpdate applies each sample in world space until the
 * tween stops, then snaps to the destination. Movers may be GameObjects or IMovable objects.
 */
using game.ai.entity;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.utils.debug;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneTween_Translate : SceneActBase
    {
        #region ================ SONDATA
        public TargetObject srcObj;
        public Vector3 srcOffset;

        public TargetObject dstObj;
        public Vector3 dstOffset;
        
        public float duration;
        public TweenWrapMode wrapMode;
        public EaseType easeType;

        public int loops;

        /// <summary>
        /// A GameObject uses its transform position. Anything else is cast to IMovable, which
        /// throws InvalidCastException when it is neither.
        /// </summary>
        static Vector3 get_position(object o, Vector3 offset)
        {
            if (o is GameObject go)
            {
                return go.transform.position + offset;
            }
            IMovable m = (IMovable)o;
            return m.position + offset;
        }

        #endregion

        #region ================ CONTEXT

        /// <summary>
        /// runner is the object being moved. It is kept as object so both kinds of mover fit.
        /// </summary>
        private class Context : BTContext
        {
            #region ================ EDITABLE

            internal readonly TweenStruct<Vector3> tween = new TweenStruct<Vector3>();
            internal object runner;
            internal Vector3 dst;

            /// <summary>
            /// A GameObject's transform is set directly and an IMovable goes through MoveTo. Any
            /// other runner, including null, is ignored.
            /// </summary>
            internal void MoveTo(Vector3 val)
            {
                switch (runner)
                {
                    case GameObject go:
                        go.transform.position = val;
                        break;
                    case IMovable m:
                        m.MoveTo(val);
                        break;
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
                runner = null;
                tween.Reset();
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


            // runner is filled straight from TryGet. On failure the status is FAILURE and nothing
            // moves.
            if (!srcObj.TryGet(input.host, out ctx.runner))
            {
                ctx.status = CompStatus.FAILURE;
                GlobalLogger.Error("no target found");
                return;
            }

            // A destination that cannot be resolved also sets FAILURE, but without a log.
            if (!dstObj.TryGet(input.host, out object dst))
            {
                ctx.status = CompStatus.FAILURE;
                return;
            }

            // Example: a source at (0,0,0) with srcOffset (0,1,0) and a destination at (5,0,0)
            // with dstOffset (0,1,0) tween from (0,1,0) to (5,1,0). Because the start includes
            // srcOffset, the mover shifts by that offset on the first sample.
            var from = get_position(ctx.runner, srcOffset);
            var to = get_position(dst, dstOffset);
            
            ctx.dst = to;
            // Near-zero duration or Quick mode places the mover at once, and Stop sets COMPLETE.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick)
            {
                ctx.Stop(to);
                return;
            }

            // A loops value of -1 is passed as int.MaxValue. The status becomes RUNING only after
            // the tween is playing.
            ctx.tween.SetStartValue(from)
                .SetEndValue(to)
                .SetDuration(duration)
                .SetEaseType(easeType)
                .SetLoopCount(loops==-1? int.MaxValue : loops)
                .SetLoopType(wrapMode)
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
                    // Apply the sample. On STOPPED, land exactly on dst.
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
