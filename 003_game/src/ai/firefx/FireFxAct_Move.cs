/*
 * Tree action that dashes the host over a random distance and angle using a RushRunner, which is
 * given the collide buff, the collision mode and the timing. The node keeps running, ticked with
 * the run's time scale, until the rush finishes.
 */
using game.ai.entity;
using game.ai.machine.vo;
using game.ai.runner;
using pure.behavior;
using pure.database.tree;
using pure.utils.mathTools;
using pure.utils.timeScale;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.firefx
{
    public sealed class FireFxAct_Move : FirefxAction
    {
        public float duration;
        public TimeScaleType durationScaleType;
        public EaseType ease;
        public Vector2 range;
        public Vector2 angles;
        public int collideBuffId;
        public RushRunner.Mode mode;
        public BuffPropertySource source;

        /// <summary>
        /// Each run owns one RushRunner; Clean exits it, also when the node is cleaned before the
        /// rush has finished.
        /// </summary>
        private class Context : BTContext
        {
            protected override void Clean()
            {
                base.Clean();
                runner.Exit();
            }

            internal readonly RushRunner runner = new RushRunner();
        }

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<Context>(input);
            var host = input.host;
            var start = host.position;
            // Example: range (2, 4) with a random value of 0.5 gives 3, and a Movement buff of 0.2
            // raises it to 3.6.
            float distance = Mathf.Lerp(range.x, range.y, host.nextRandom);
            if ((source & BuffPropertySource.Buff) != 0)
            {
                var v = input.fxSource.getBuffProperty((int)BuffProperty.MoveDistanceAdd);
                distance *= 1 + v;
            }

            // The angle offset is relative to the host's current facing, so angles (0, 0) dash
            // straight ahead.
            float deltaA = Mathf.Lerp(angles.x, angles.y, host.nextRandom);
            float angle = deltaA + host.orientation;
            Vector3 end = start + VectorMath.Rotate(Vector3.forward, angle) * distance;
            context.runner
                .SetEntity(host)
                .SetBuff(collideBuffId)
                .SetPosition(start, end)
                .SetPotentialTargets(input.potentialTargets)
                .SetCollide(mode)
                .SetTime(duration, durationScaleType)
                .Enter(input.now);

            // A rush that is already done after Enter completes the node without waiting for an
            // update.
            if (context.runner.isDone)
            {
                context.runner.Exit();
                context.status = CompStatus.COMPLETE;
            }
            else
            {
                context.status = CompStatus.RUNING;
            }
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<Context>(input);
            if (context.status == CompStatus.RUNING)
            {
                context.runner.Tick(input.now, input.GetTimeScale());
                if (context.runner.isDone)
                {
                    context.runner.Exit();
                    context.status = CompStatus.COMPLETE;
                }
            }

            return context.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }
    }
}
