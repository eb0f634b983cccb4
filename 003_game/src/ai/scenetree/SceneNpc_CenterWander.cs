/*
 * Moves the host to a random point near a target. OnStart reads the target's position and offsets
 * it by up to radius on x and z. In interpolated mode it places the host there; otherwise it finds
 * a path and hands it to a pooled PathRunner_RVO that a SpeedSource drives. OnUpdate ticks the
 * runner until it is done or the host is close to the point, then releases the runner and
 * succeeds. A missing target or a failed path search ends the node with success straight away.
 */
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.runner;
using game.mono.data;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.utils.animation;
using pure.utils.debug;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneNpc_CenterWander : SceneActBase
    {
        public TargetObject target;

        public float radius;

        public float speed;

        public bool useModelSpeed;

        /// <summary>
        /// Per-run state: the chosen point, the active runner and the speed source handed to it.
        /// Clear exits the runner and drops it, and it also runs from Clean.
        /// </summary>
        private class Context : BTContext
        {
            internal Vector3 destiny;

            internal PathRunner_RVO runner;

            internal void Clear()
            {
                if (this.runner != null)
                {
                    this.runner.Exit();
                    this.runner = null;
                }
            }

            protected override void Clean()
            {
                base.Clean();
                this.Clear();
            }

            internal SpeedSource speed = new SpeedSource();
        }

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            IModelEntity host = input.host;
            Context context = GetContext<Context>(input);
            object found;
            if (!target.TryGet(host, out found))
            {
                GlobalLogger.Error(string.Format("No target found at {0} {1}", target.mode, target.id));
                context.status = CompStatus.COMPLETE;
                return;
            }
            Vector3 destination = ((!(found is GameObject)) ? ((IModelEntity)found).position : ((GameObject)found).transform.position);
            // Each axis takes its own nextRandom draw, and Lerp clamps t to 0..1. With radius 2
            // and draws 0.25 and 1, the offset is (-1, 0, 2), so the point lies in a square around
            // the target, not a circle.
            Vector3 offset = new Vector3(Mathf.Lerp(0f - radius, radius, host.nextRandom), 0f, Mathf.Lerp(0f - radius, radius, host.nextRandom));
            destination += offset;
            // In interpolated mode no path is searched: the host is placed on the point and the
            // node completes.
            if (input.mode == ProcessMode.Quick)
            {
                input.host.MoveTo(destination);
                context.status = CompStatus.COMPLETE;
                return;
            }
            context.destiny = destination;
            PathFindContext ctx = new PathFindContext
            {
                source = host.position,
                destiny = destination,
                radius = host.radius,
                loopAdd = host.data.pathFindLoopAdd
            };
            PathFoundResult pathFoundResult = host.navScene.FindPath(ctx, out var result);
            // Ready is a flag bit, so any result that carries it counts as a usable path in
            // result.
            if ((pathFoundResult & PathFoundResult.Success) != 0)
            {
                context.runner = PathRunner_RVO.Get();
                context.speed.entity = host;
                // With useModelSpeed, the speed comes from the physics component, which also sets
                // the animator speed mode. If physics has no speed, it falls back to the entity's
                // move speed; without useModelSpeed, the speed field is used.
                if (useModelSpeed)
                {
                    if (host.physic.TryGetSpeed(out var speed))
                    {
                        context.speed.origin = speed.speed;
                        new AnimatorSetJob().SetInt(host, AnimatorType.SpeedMode, speed.speedMode);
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
                context.runner.Set(input.host, context.speed, result);
                context.runner.Enter();
                context.status = CompStatus.RUNING;
            }
            else
            {
                context.status = CompStatus.COMPLETE;
            }
        }

        /// <summary>
        /// Compares only the horizontal offset, squared. A threshold of 0.3 is about 0.55 units, so
        /// a host 0.5 units away on the ground counts as arrived whatever its height.
        /// </summary>
        private static bool arrive_destiny(IMovable host, Vector3 dst)
        {
            return VectorMath.ToVec2(host.position - dst).sqrMagnitude < 0.3;
        }

        /// <summary>
        /// Does nothing once the runner is cleared; otherwise ticks it with the current time and
        /// finishes when it is done or the host has already arrived.
        /// </summary>
        private static void update_runner(IMovable host, Context ctx, double now)
        {
            var runner = ctx.runner;
            if (runner == null)
            {
                return;
            }

            runner.Tick(now);
            var quit = false;
            if (runner.Done)
            {
                quit = true;
            }
            else if (arrive_destiny(host, ctx.destiny))
            {
                quit = true;
            }

            if (quit)
            {
                on_complete(ctx);
            }
        }

        private static void on_complete(Context ctx)
        {
            ctx.status = CompStatus.COMPLETE;
            ctx.Clear();
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                // A switch to interpolated mode mid-walk snaps the host to the stored point
                // instead of ticking further.
                if (input.mode == ProcessMode.Quick)
                {
                    input.host.MoveTo(ctx.destiny);
                    ctx.status = CompStatus.COMPLETE;
                }
                else
                {
                    update_runner(input.host, ctx, input.now);
                }
            }

            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
