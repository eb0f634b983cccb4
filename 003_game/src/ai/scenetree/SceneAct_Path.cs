/*
 * Walks a character along a PathWayPoint_Dll waypoint path, optionally repeating it with a wait
 * between passes and either a fixed or a ping-pong direction. OnStart caches the path, picks the
 * host or the scene's follow target as player and starts the first pass through prepare_go.
 * OnUpdate ticks the move runner; when a pass is done, on_way_complete either schedules the next
 * pass by setting status Pause with a moveTime, or finishes. Scene pause and resume go through
 * pauseMode: a pause freezes the runner at once, and after a resume it waits resumeInterval before
 * moving again. Quick mode snaps the player to the path's tail.
 */
using System;
using game.ai.auxliliary;
using game.manager;
using game.mono.mono;
using game.ai.entity;
using game.ai.runner;
using pure.behavior;
using pure.utils.animation;
using pure.utils.memory;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.tween;
using UnityEngine;
using Debug = pure.utils.debug.GlobalLogger;

namespace game.ai.scenetree
{
    public sealed class SceneAct_Path : SceneActBase
    {
        public int               path;
        public float             speed;
        public bool              forHost;
        public bool              useModelSpeed;
        public TweenWrapMode     wrapMode;
        public float             interval;
        public int               loops;
        public bool              useRvo;
        public float             resumeInterval;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);

            // The path lookup is cached in the context and only redone after Clean nulls it.
            if (!context.path)
            {
                context.path = path.InstanceIdToObject<PathWayPoint_Dll>();
            }
            if (!context.path)
            {
                Debug.Error($"InstanceId {path} is not a gameObject");
                context.status = CompStatus.FAILURE;
                return;
            }

            // A path needs at least two waypoints to give a segment to walk.
            if (context.path.paths.Count < 2)
            {
                Debug.Error($"Path {path} has only one waypoint");
                context.status = CompStatus.FAILURE;
                return;
            }

            context.dst            = context.path.tailPos;
            context.pauseTime = 0;
            context.pauseMode = PauseMode.None;
            context.head2Tail   = true;
            context.currentLoops   = 0;
            
            // With forHost the scene's follow target is used only if it is an IModelEntity; when
            // there is no player the action succeeds without moving anything.
            context.player = forHost ? SceneCenter.followTarget as IModelEntity : input.host;
            if (context.player == null)
            {
                context.status = CompStatus.COMPLETE;
                return;
            }

            if (input.mode == ProcessMode.Quick)
            {
                context.player.MoveTo(context.dst);
                context.status = CompStatus.COMPLETE;
                return;
            }

            context.moveTime = input.now + interval;
            prepare_go(true, context);
        }

        private void prepare_go(bool head, Context ctx)
        {
            // Each pass gets a new runner; before the next pass calls this, on_way_complete exits
            // the previous one through Clear.
            if (useRvo) ctx.runner = MoveRunner_RVO.Get();
            else ctx.runner = MoveRunner_Path3D.Get();
            ctx.runner.updateAnim = false;
            ctx.runner.blockAtEnd = false;
            
            var way = ctx.path.GetWaypoint3D(head);
            // The player is snapped onto the first waypoint of the chosen direction, so every pass
            // starts from the path's end rather than from where the player stands.
            ctx.player.MoveTo(way[0]);
            // forHost or useModelSpeed follow the player's own speed through SpeedSource;
            // otherwise the fixed speed field is used.
            if (forHost || useModelSpeed)
            {
                var g = new SpeedSource
                {
                    entity = ctx.player,
                    origin = ctx.player.speed
                };
                ctx.runner.Set(ctx.player, g);
            }
            else
            {
                ctx.runner.Set(ctx.player, new FixSpeedSource(speed));
            }

            // Preset is given the player's own clock time, while later ticks pass input.now.
            ctx.runner.Preset(way, ctx.player.time.time, 0);
            ctx.runner.Enter();
            ctx.status = CompStatus.RUNING;
        }
        
        private static void quick_stop(Context ctx)
        {
            ctx.player.MoveTo(ctx.dst);
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            // In quick mode every update ends the action with the player placed on the tail
            // position.
            if (input.mode == ProcessMode.Quick) quick_stop(context);
            // Status Pause is the wait between passes: once moveTime has passed, the next pass
            // starts in the head2Tail direction and status becomes Running in this same update.
            if (context.status == CompStatus.WAIT && input.now > context.moveTime)
            {
                prepare_go(context.head2Tail, context);
            }
            if (context.status == CompStatus.RUNING)
            {
                // pauseMode is separate from status Pause: it tracks a scene pause, during which
                // the runner is not ticked, and the wait after a resume.
                switch (context.pauseMode)
                {
                    case PauseMode.Pause:
                        break;
                    case PauseMode.None:
                        context.runner.Tick(input.now);
                        if (context.runner.Done)
                        {
                            on_way_complete(context, input.now);
                        }
                        break;
                    case PauseMode.WaitResume:
                        try_resume(context, input);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return context.status.Get();
        }

        /// <summary>
        /// Loop counting: with loops 3 the first two completions schedule another pass and the
        /// third finishes, so three passes run; loops 0 or 1 give one pass and -1 repeats without
        /// end. PingPong flips the direction each pass, other wrap modes restart head to tail, and
        /// None always finishes after one pass.
        /// </summary>
        private void on_way_complete(Context ctx, double now)
        {
            ctx.Clear();
            if (wrapMode != TweenWrapMode.None)
            {
                ctx.currentLoops++;
                if (ctx.currentLoops < loops || loops == -1)
                {
                    if (wrapMode == TweenWrapMode.PingPong)
                    {
                        ctx.head2Tail = !ctx.head2Tail;
                    }
                    else
                    {
                        ctx.head2Tail = true;
                    }

                    ctx.moveTime   = now + interval;
                    ctx.status     = CompStatus.WAIT;
                    return;
                }

                on_all_complete(ctx);
                return;
            }
            on_all_complete(ctx);
        }

        private static void on_all_complete(IBTContext ctx)
        {
            ctx.status     = CompStatus.COMPLETE;
        }

        protected override void OnPause(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            // A repeated pause does not pause the runner again, but pauseTime is updated on every
            // call.
            if (ctx.pauseMode != PauseMode.Pause)
            {
                ctx.pauseMode = PauseMode.Pause;
                
                var j = new AnimatorSetJob();
                j.SetBool(input.host, AnimatorType.IsRunning, false);
                
                if (ctx.runner != null)
                {
                    ctx.runner.Pause();
                }
            }
            ctx.pauseTime = input.now;
        }

        private void try_resume(Context ctx, SceneInput input)
        {
            if (ctx.pauseMode != PauseMode.WaitResume) return;
            var now      = input.now;
            // The wait counts from the last pause time, not from the resume: with resumeInterval 1
            // and a pause at 10.0, movement restarts at the first update from 11.0 on.
            if (now - ctx.pauseTime < resumeInterval) return;
            ctx.pauseMode = PauseMode.None;
            if (ctx.runner != null)
            {
                ctx.runner.Resume();
            }
            var j = new AnimatorSetJob();
            j.SetBool(input.host, AnimatorType.IsRunning, true);
        }
        
        protected override void OnResume(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            // On resume the running animation stays off; try_resume switches it back on when the
            // runner actually restarts.
            var j = new AnimatorSetJob();
            j.SetBool(input.host, AnimatorType.IsRunning, false);
            ctx.pauseMode = PauseMode.WaitResume;
        }
        
        private class Context : BTContext
        {
            internal PathWayPoint_Dll                              path;
            internal MoveRunner_Path                               runner;
            internal IModelEntity                                  player;
            internal int                                           currentLoops;
            internal bool                                          head2Tail;
            internal Vector3                                       dst;
            internal PauseMode                                     pauseMode = PauseMode.None;
            /// <summary>
            /// -1 means no next pass is scheduled.
            /// </summary>
            internal double                                        moveTime = -1;
            internal double                                        pauseTime;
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

                player         = null;
                path         = null;
                currentLoops = 0;
                moveTime   = -1;
                head2Tail   = false;
                dst   = Vector3.zero;
                pauseMode  = PauseMode.None;
                pauseTime = 0;
            }
        }
        
        private enum PauseMode
        {
            None,
            Pause,
            WaitResume,
        }
    }
}
