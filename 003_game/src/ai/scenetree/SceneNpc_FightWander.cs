/*
 * Strafes the host in combat for a random time. OnStart picks a duration in timeRange, saves the
 * host's physic status, turns RVO on and stores the host. Each OnUpdate faces the current target
 * and turns the facing into a forward, back, left or right direction. It then sets the animator's
 * direction and running values and pushes a preferred velocity, with the speed source as max
 * speed. When time is up the node succeeds, and cleaning the context restores the saved status and
 * stops the host.
 */
using game.ai.auxliliary;
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.utils.animation;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneNpc_FightWander : SceneActBase
    {
        public DirectionMode dir;

        public Vector2 timeRange;

        public float speed;

        private class Context : BTContext
        {
            internal PhysicStatus cache;

            internal double startTime;

            internal float duration;

            internal IModelEntity entity;

            internal readonly SpeedSource speedSource = new SpeedSource();

            /// <summary>
            /// Undoes OnStart on the stored entity: it restores the cached physic status, zeroes
            /// velocities and max speed, and resets the animator direction mode. The finally block
            /// clears entity even if a step throws, so a second call does nothing.
            /// </summary>
            private void clear()
            {
                if (this.entity == null)
                {
                    return;
                }

                try
                {
                    this.entity.physicStatus = cache;
                    this.entity.preferVelocity = Vector3.zero;
                    this.entity.velocity = Vector3.zero;
                    this.entity.maxSpeed = 0f;
                    var animatorSetJob = default(AnimatorSetJob);
                    animatorSetJob.SetInt(this.entity, AnimatorType.DirMode, 0);
                    this.speedSource.entity = null;
                }
                finally
                {
                    this.entity = null;
                }
            }

            protected override void Clean()
            {
                base.Clean();
                this.clear();
            }
        }

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            Context context = GetContext<Context>(input);
            context.speedSource.entity = input.host;
            context.speedSource.origin = speed;
            context.startTime = input.now;
            // Lerp clamps the random value to 0..1: with timeRange (1, 3) and nextRandom 0.5, the
            // host wanders for 2 units of input.now.
            context.duration = Mathf.Lerp(timeRange.x, timeRange.y, input.host.nextRandom);
            IModelEntity host = input.host;
            context.cache = host.physicStatus;
            host.physicStatus = new PhysicStatus(host.physicStatus) { useRvo = true };
            context.entity = host;
            context.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            Context ctx = GetContext<Context>(input);
            // Checked before steering, so the tick that passes the duration already leaves the
            // host alone.
            if (input.now - ctx.startTime > ctx.duration)
            {
                ctx.status = CompStatus.COMPLETE;
            }

            IModelEntity host = input.host;
            if (ctx.status == CompStatus.RUNING)
            {
                IModelEntity tg = host.targets.Get(TargetType.Current);
                if (tg != null)
                {
                    host.LookAt(tg);
                }
                // The direction is built from the facing after LookAt. dm is the value written to
                // the animator's DirMode: 0 to 3 for forward, back, left and right.
                float angle = host.localOrient;
                Vector3 dir = VectorMath.Rotate(Vector3.forward, angle);
                int dm = 0;
                switch (this.dir)
                {
                    case DirectionMode.None:
                    case DirectionMode.Forward:
                        {
                            dm = 0;
                            break;
                        }
                    case DirectionMode.Back:
                        {
                            dir *= -1f;
                            dm = 1;
                            break;
                        }
                    case DirectionMode.Left:
                        {
                            dir = VectorMath.ToVec3(VectorMath.GetPerp(VectorMath.ToVec2(dir)));
                            dm = 2;
                            break;
                        }
                    case DirectionMode.Right:
                        {
                            // Right is the negation of the perpendicular that Left uses.
                            dir = VectorMath.ToVec3(VectorMath.GetPerp(VectorMath.ToVec2(dir))) * -1f;
                            dm = 3;
                            break;
                        }
                }

                // The host counts as running when its horizontal speed squared exceeds 0.001,
                // which is about 0.03 units per time unit.
                var isRunning = VectorMath.ToVec2(host.velocity).sqrMagnitude > 0.001f;
                var animatorSetJob = default(AnimatorSetJob);
                animatorSetJob.SetInt(host, AnimatorType.DirMode, dm);
                animatorSetJob.SetBool(host, AnimatorType.IsRunning, isRunning);
                // Only the direction matters here, scaled to length 100; maxSpeed is recomputed
                // from the speed source on every tick.
                host.preferVelocity = dir.normalized * 100f;
                host.maxSpeed = ctx.speedSource.Calculate();
            }

            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
    }
}
