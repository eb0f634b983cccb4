/*
 * Tree action that moves the host from its position to a random end point using a PushWallRunner,
 * which is given the push power and the wall width. The node keeps running, ticked with the run's
 * time scale, until the runner is done.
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
    public class FireFxAct_MoveCollide : FirefxAction
    {
        public float duration;
        public TimeScaleType durationScaleType;
        public Vector2 range;
        /// <summary>
        /// Defaults to no angle offset, so unless it is changed the move goes straight along the
        /// host's facing.
        /// </summary>
        public Vector2 angles = new Vector2(0, 0);
        public BuffPropertySource source;
        public float wallWidth;
        public float pushPower;

        /// <summary>
        /// Clean exits the runner, which also covers a node that is cleaned before the push has
        /// ended.
        /// </summary>
        private class Context : BTContext
        {
            protected override void Clean()
            {
                base.Clean();
                runner.Exit();
            }

            internal readonly PushWallRunner runner = new PushWallRunner();
        }

        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var context = GetContext<Context>(input);
            var host = input.host;
            var start = host.position;
            // The distance is picked between range.x and range.y and, with the Buff flag, scaled
            // by one plus the Movement buff; for example, 5 with a buff of -0.4 becomes 3.
            float distance = Mathf.Lerp(range.x, range.y, host.nextRandom);
            if ((source & BuffPropertySource.Buff) != 0)
            {
                var v = input.fxSource.getBuffProperty((int)BuffProperty.MoveDistanceAdd);
                distance *= 1 + v;
            }

            float deltaA = Mathf.Lerp(angles.x, angles.y, host.nextRandom);
            float angle = deltaA + host.orientation;
            Vector3 end = start + VectorMath.Rotate(Vector3.forward, angle) * distance;
            context.runner
                .SetEntity(host)
                .SetPosition(start, end)
                .SetPotentialTargets(input.potentialTargets)
                .SetTime(duration, durationScaleType)
                .SetPushPower(pushPower)
                .SetWallWidth(wallWidth)
                .Enter(input.now);

            // A runner that is already done after Enter completes the node at once.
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
