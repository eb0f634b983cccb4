/*
 * Moves an entity along a waypoint path from a scene object over time, as a scene tree action.
 * OnStart looks up the path object by instance id and reads its waypoints in the chosen direction.
 * It then suspends the entity's physic status and plays a Vector3 tween through a
 * PathInterpolator. OnUpdate moves the entity to each sampled point and, per the direction mode,
 * turns it relative to the step taken. When the tween stops, or in Quick mode, the entity is
 * placed on the path's end point, and clear restores the saved physic status.
 */
using System;
using game.ai.entity;
using game.manager;
using game.mono.mono;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.mathTools;
using pure.utils.tween;
using pure.utils.tween.calc;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneTween_Path : SceneActBase
    {
        #region ================ SONDATA
        public float duration;
        public TweenWrapMode wrapMode;
        public EaseType easeType;
        public int path;
        public int loops;
        public DirectionMode direction;
        public EasePathType pathType;
        public bool forHost;
        public bool head2Tail;

        #endregion

        #region ================ CONTEXT

        /// <summary>
        /// Per-run state. A non-null entity is what tells clear that a physic status still has to
        /// be restored.
        /// </summary>
        private class Context : BTContext
        {
            #region ================ EDITABLE
            internal readonly PathInterpolator interpolator = new PathInterpolator();
            internal readonly TweenStruct<Vector3> tween = new TweenStruct<Vector3>();

            internal IModelEntity entity;
            internal Vector3 previous;
            internal DirectionMode direction;
            internal Vector3 dst;
            internal PhysicStatus physicStatus;

            /// <summary>
            /// Steps shorter than 1e-3 return without updating previous, so tiny moves add up until
            /// they pass the threshold. This also keeps the heading from being computed from a
            /// near-zero vector.
            /// </summary>
            internal void MoveTo(Vector3 pos)
            {
                if ((pos - previous).magnitude < 1e-3) return;

                if (entity == null) return;
                IPhysicScene sce = entity.navScene;
                var local = pos;
                if (sce != null && sce.dynamic)
                {
                    // On a dynamic nav scene the world point is converted to that scene's local
                    // space before moving; the step and heading stay in world space.
                    local = sce.worldToLocal.MultiplyPoint(pos);
                }
                entity.MoveTo(local);

                // The heading comes from the horizontal part of the world-space step.
                var dir = pos - previous;
                previous = pos;
                dir.y = 0;
                switch (direction)
                {
                    case DirectionMode.Forward:
                        entity.orientation = VectorMath.CalcOrientation(dir);
                        break;
                    case DirectionMode.Back:
                        entity.orientation = VectorMath.CalcOrientation(-dir);
                        break;
                    // Left and Right pass the step turned a quarter turn in the XZ plane. For a
                    // step of (1,0,0), Left passes (0,0,1) and Right passes (0,0,-1).
                    case DirectionMode.Left:
                        entity.orientation = VectorMath.CalcOrientation(new Vector3(-dir.z, 0, dir.x));
                        break;
                    case DirectionMode.Right:
                        entity.orientation = VectorMath.CalcOrientation(new Vector3(dir.z, 0, -dir.x));
                        break;
                    case DirectionMode.None:
                        break;
                    // Any DirectionMode not listed above throws.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            internal void Stop(Vector3 pos)
            {
                MoveTo(pos);
                clear();
                status = CompStatus.COMPLETE;
            }

            /// <summary>
            /// Puts back the physic status saved in OnStart before dropping the entity. previous
            /// goes back to zero.
            /// </summary>
            void clear()
            {
                previous = Vector3.zero;
                tween.Reset();
                if (entity != null)
                {
                    entity.physicStatus = physicStatus;
                    entity = null;
                }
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


            PathWayPoint_Dll mono = GameObjectUtils.InstanceIdToObject<PathWayPoint_Dll>(path);
            // If the path object is missing or has no paths, OnStart returns early. This happens
            // before the entity's physic status is changed and leaves the context status
            // untouched.
            if (!mono || mono.paths.Count == 0) return;
            var entity = forHost ? (IModelEntity)SceneCenter.followTarget : input.host;

            // head2Tail picks the tail as the destination, otherwise the head. The same flag is
            // passed to GetWaypoint3D for the waypoint order.
            var dstPos = head2Tail ? mono.tailPos : mono.headPos;
            ctx.dst = dstPos;
            // The current physic status is saved and set to None for the run; clear puts it back.
            ctx.physicStatus = entity.physicStatus;
            entity.physicStatus = PhysicStatus.None;

            ctx.entity = entity;
            ctx.direction = direction;
            ctx.status = CompStatus.RUNING;

            // Near-zero duration or Quick mode: Stop places the entity on the end point and
            // restores its physic status at once.
            if (duration <= 0.0001f || input.mode == ProcessMode.Quick)
            {
                ctx.Stop(dstPos);
                return;
            }

            var waypoints = mono.GetWaypoint3D(head2Tail);

            
            ctx.interpolator.waypoints = waypoints;
            ctx.interpolator.pathType = pathType;

            // previous starts at the first waypoint, so the first step's heading is measured from
            // the path start.
            ctx.previous = waypoints[0];
            // The interpolator supplies the positions between the start and end values along the
            // waypoints, using the given path type. A loops value of -1 is passed as int.MaxValue.
            ctx.tween.SetInterpolator(ctx.interpolator)
                .SetStartValue(waypoints[0])
                .SetEndValue(waypoints[waypoints.Length - 1])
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
                    // Move to the sampled point. On STOPPED, finish exactly on dst rather than on
                    // the last sample.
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
        /// Pause and resume act on the tween only, so the physic status stays at None while paused.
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
