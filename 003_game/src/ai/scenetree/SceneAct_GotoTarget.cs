/*
 * Moves the host toward a target that DestinyLocation resolves, either at once in quick mode or by
 * finding a path in the host's nav scene and driving a PathRunner_RVO each tick. OnStart stores
 * two things in the per-input Context: the fixed destination point and the target object it came
 * from. OnUpdate then ticks the runner until it reports Done, or until the host comes within
 * threshold of either the point or the object's current position. Any case with nothing to walk to
 * (no position, no path) ends in Success. On completion or on Clean, Context.Clear exits and drops
 * the runner.
 */
using pure.database.tree;
using pure.physic;
using game.physic;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.runner;
using game.mono.data;
using pure.behavior;
using pure.utils.animation;
using pure.utils.mathTools;
using UnityEngine;
using Debug = pure.utils.debug.GlobalLogger;

namespace game.ai.scenetree
{
    public sealed class SceneAct_GotoTarget : SceneActBase
    {
        public TargetObject targetObj;
        public float distance;
        public bool useModelSpeed;
        public float speed;
        public float threshold;
        public bool forceXAxis;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var host    = input.host;
            var context = GetContext<Context>(input);
            var dest    = new DestinyLocation(targetObj, distance, forceXAxis);
            // FindPosition gives the destination point and also the target object behind it, kept
            // in context.dst so arrival can later be checked against where that object has moved;
            // when no position is found the action succeeds without moving the host.
            if (!dest.FindPosition(input, out var dst, out context.dst))
            {
                context.status = CompStatus.COMPLETE;
                return;
            }

            if (input.mode == ProcessMode.Quick)
            {
                host.MoveTo(dst);
                context.status = CompStatus.COMPLETE;
                return;
            }

            context.destiny = dst;

            var findPath = new PathFindContext
            {
                source    = host.position,
                destiny   = dst,
                radius    = host.radius,
                loopAdd   = host.data.pathFindLoopAdd
            };
            var result = host.navScene.FindPath(findPath, out var way);
            // FindPath returns flags and only the HaveWay bit decides whether to walk; a result
            // without it ends the action in Success with the host left where it stands.
            if ((result & PathFoundResult.Success) != 0)
            {
                context.runner    = PathRunner_RVO.Get();
                context.speed.entity = host;
                // Speed choice: an Aux_Npc whose physics reports a speed for its current mode uses
                // that speed and pushes its speedMode to the animator; any other host under
                // useModelSpeed uses host.speed; without useModelSpeed the fixed speed field is
                // used.
                if (useModelSpeed)
                {
                    if (host.data is Aux_Npc && host.physic.TryGetSpeed(host.mode, out SpeedData speedData))
                    {
                        context.speed.origin = speedData.speed;
                        var animSet          = new AnimatorSetJob();
                        animSet.SetInt(host, AnimatorType.SpeedMode, speedData.speedMode);
                    }
                    else
                    {
                        context.speed.origin = host.speed;
                    }
                }
                else
                {
                    context.speed.origin = speed;
                }

                context.runner.Set(input.host, context.speed, way);
                
                context.runner.Enter();
                
                context.status = CompStatus.RUNING;
            }
            else
            {
                context.status = CompStatus.COMPLETE;
            }
        }
        /// <summary>
        /// Arrival is tested on the ToVec2 projection of the offset, comparing squared lengths:
        /// with threshold 0.5 the squared distance must be below 0.25, i.e. within 0.5 units.
        /// </summary>
        private bool arrive_destiny(IMovable host, Vector3 dst)
        {
            return (host.position - dst).ToVec2().sqrMagnitude < threshold.Sqr();
        }

        /// <summary>
        /// Overload for the target object: reads the live position of a GameObject or IMovable and
        /// returns false for any other object, including null, so such a target never counts as
        /// reached.
        /// </summary>
        private bool arrive_destiny(IMovable host, object dst)
        {
            Vector3 dstPos;
            if (dst is GameObject go) dstPos = go.transform.position;
            else if (dst is IMovable movable) dstPos = movable.position;
            else return false;

            return (host.position - dstPos).ToVec2().sqrMagnitude < threshold.Sqr();
        }

        private void update_runner(IMovable host, Context ctx, double now)
        {
            var runner = ctx.runner;
            if (runner == null) return;
            runner.Tick(now);

            // Three exits, checked in order after the tick: the runner finished its way, the host
            // reached the fixed destination, or the host reached where the target object is now,
            // which differs from the first point once the target has moved since OnStart.
            bool complete = false;
            if (runner.Done)
            {
                complete = true;
            }
            else if (arrive_destiny(host, ctx.destiny))
            {
                complete = true;
            }
            else if (arrive_destiny(host, ctx.dst))
            {
                complete = true;
            }

            if (complete)
            {
                on_complete(ctx);
            }
        }

        /// <summary>
        /// Clear exits and nulls the runner, so a later Clean finds it null and does nothing more.
        /// </summary>
        private static void on_complete(Context ctx)
        {
            ctx.status = CompStatus.COMPLETE;
            ctx.Clear();
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            if (context.status == CompStatus.RUNING)
            {
                // Quick mode mid-walk snaps the host onto the stored destination point and reports
                // Success.
                if (input.mode == ProcessMode.Quick)
                {
                    input.host.MoveTo(context.destiny);
                    context.status = CompStatus.COMPLETE;
                }
                else
                {
                    update_runner(input.host, context,input.now);
                }
            }
            return context.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        private class Context : BTContext
        {
            internal Vector3                                        destiny;
            internal PathRunner_RVO                                 runner;
            /// <summary>
            /// Created once per context and reused; OnStart overwrites its entity and origin on
            /// every start.
            /// </summary>
            internal SpeedSource                                    speed = new SpeedSource();
            internal object                                         dst;
            internal void Clear()
            {
                if (runner != null)
                {
                    runner.Exit();
                    runner = null;
                }
            }
            protected override void Clean()
            {
                base.Clean();
                Clear();
            }
        }
    }
}
