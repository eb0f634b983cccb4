/*
 * Plays a fire-effect tree from the host a set number of times, with a delay before each shot,
 * aimed at a shared target or at a random point around the host. OnStart looks up the asset and
 * sets the first timer. OnUpdate moves the per-run Context from Active (waiting for fireTime) to
 * Runing (ticking an FxFireRunner) and finally to Success. play_fx builds the runner, and
 * move_next disposes it before setting the next timer or finishing. Offline processing skips
 * playback and reports success at once.
 */
using game.ai.entity;
using game.ai.firefx;
using game.mono.mono;
using pure.assetdb;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.debug;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_PlayFx : SceneActBase
    {
        public string fx;
        /// <summary>
        /// Delay before each shot, in the units of input.now: counted from start for the first shot
        /// and from the end of the previous runner after that.
        /// </summary>
        public float interval;
        /// <summary>
        /// Lerped by one host random sample, with x at 0 and y at 1; it is ignored when
        /// output.fxTarget is set.
        /// </summary>
        public Vector2 distanceRange;
        public Vector2 orientRange;
        public bool isOrientOffset;
        /// <summary>
        /// Number of shots, where -1 repeats forever; 0 and 1 both give a single shot, because the
        /// count is only checked after the first shot finishes.
        /// </summary>
        public int loops;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (input.mode == ProcessMode.Quick) {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            if (TreeFileUtils.TryGet(fx, out ctx.asset)) {
                ctx.currentLoop = 0;
                ctx.fireTime = input.now + interval;
                // Saved once, so isOrientOffset adds to the heading at start and not to the
                // heading left by earlier shots.
                ctx.orient = input.host.orientation;
                ctx.status = CompStatus.WAIT;
            } else {
                GlobalLogger.Error(string.Format("fx {0} is not a FxTree ", fx));
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            // Under offline mode a runner in flight is disposed at once instead of being ticked to
            // its end.
            if (ctx.status == CompStatus.RUNING && input.mode == ProcessMode.Quick) {
                ctx.Clear();
                ctx.status = CompStatus.COMPLETE;
            } else {
                switch (ctx.status) {
                    case CompStatus.WAIT:
                        // The comparison is strict, so a shot fires on the first update after
                        // fireTime and never on the tick where it is reached.
                        if (input.now > ctx.fireTime) {
                            play_fx(input, output, ctx);
                        }
                        break;
                    case CompStatus.RUNING:
                        ctx.runner.Tick(input.now);
                        if (ctx.runner.Done) {
                            move_next(ctx, input.now);
                        }
                        break;
                }
            }
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        private void play_fx(SceneInput input, SceneOutput output, Context ctx)
        {
            var host = input.host;
            // Distance and orientation each read nextRandom separately, so they vary
            // independently; for example, range (2,6) with a sample of 0.25 gives a distance of 3.
            float distance = Mathf.Lerp(distanceRange.x, distanceRange.y, host.nextRandom);
            float orient = Mathf.Lerp(orientRange.x, orientRange.y, host.nextRandom);
            if (isOrientOffset) {
                orient += ctx.orient;
            }
            // The host turns to the chosen heading even when a preset target overrides the aim
            // point.
            input.host.orientation = orient;
            var runner = new FxFireRunner(input.host, ctx.asset);
            if (output.fxTarget != null) {
                runner.targetPos = output.fxTarget.position;
                runner.presetTarget = output.fxTarget;
            } else {
                // Forward is rotated by orient degrees around Y and scaled by distance, around the
                // host: orient 90 with distance 3 gives about (3,0,0) from the host's position.
                runner.targetPos = host.position + Quaternion.Euler(new Vector3(0, orient, 0)) * Vector3.forward * distance;
            }
            ctx.runner = runner;
            ctx.status = CompStatus.RUNING;
        }

        private void move_next(Context ctx, double now)
        {
            // The finished runner is disposed before a new one is created, so each context holds
            // at most one runner.
            ctx.Clear();
            if (++ctx.currentLoop < loops || loops == -1) {
                ctx.fireTime = now + interval;
                ctx.status = CompStatus.WAIT;
            } else {
                ctx.status = CompStatus.COMPLETE;
            }
        }

        private class Context : BTContext
        {
            internal FxFireRunner runner;
            internal FireFxRoot asset;
            internal int currentLoop;
            internal double fireTime;
            internal float orient;

            /// <summary>
            /// The null check lets both move_next and Clean call this without disposing twice.
            /// </summary>
            internal void Clear()
            {
                if (runner != null) {
                    runner.Dispose();
                    runner = null;
                }
            }

            protected override void Clean()
            {
                base.Clean();
                Clear();
                asset = null;
                currentLoop = 0;
                fireTime = 0;
                orient = 0;
            }
        }
    }

}
