/*
 * Lends a scene target entity to a cutscene act runner and reports when that runner finishes. The
 * target is resolved through TargetObject relative to the node's host and must be a model entity.
 * A new SceneActRunner_Actor is attached to it and bound to the plot, and process_next forwards
 * the scene runner's advance events to it. OnUpdate polls the runner and forces quick completion
 * in quick mode. Pause, resume and stop act on the runner, and completion removes the listener and
 * drops it.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.debug;

namespace game.ai.scenetree
{
    public sealed class ScenePlot_TargetActor : SceneActBase
    {
        public TargetObject target;
        public bool lockHost;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);

            // A target that cannot be resolved, or that is not a model entity, sets Error and is
            // logged; OnUpdate then reports Success because Error is not Working.
            if(!target.TryGet(input.host, out var o) || !(o is IModelEntity))
            {
                ctx.status = CompStatus.FAILURE;
                GlobalLogger.Error($"No Target find at {target.mode} {target.id}");
                return;
            }
            var entity = (IModelEntity)o;
            // Move rights go only to the host entity, and only when lockHost is set.
            var rightToMove = entity.isHost && lockHost;
            var runner = new SceneActRunner_Actor(input.root, this, rightToMove);
            // The runner returned by Attach is kept and driven, so later calls go through it.
            ctx.runner = entity.Attach(runner);
            ctx.runner.SetPlot(input.plot);
            ctx.status = CompStatus.RUNING;
            input.runner.processNext.AddListener(process_next);
        }
        private void process_next(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.runner != null)
            {
                ctx.runner.ProcessNext();
            }
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                SceneActRunnerBase actRunner = ctx.runner;
                if (actRunner != null)
                {
                    // Quick mode asks the runner to finish at once, and the Done check that
                    // follows can then end the node on the same update.
                    if (input.mode == ProcessMode.Quick) actRunner.QuickComplete();
                    if (actRunner.Done) on_complete(input, ctx);
                }
                else
                {
                    ctx.status = CompStatus.COMPLETE;
                }
            }
            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
        protected override void OnPause(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.runner != null) ctx.runner.Pause();
        }
        protected override void OnStop(SceneInput input, SceneOutput output)
        {
            on_complete(input, GetContext<Context>(input));
        }
        protected override void OnResume(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.runner != null) ctx.runner.Resume();
        }
        /// <summary>
        /// Reached from both OnUpdate and OnStop. Removing the listener stops further advance
        /// requests reaching this node, and clearing the runner makes later pause and resume calls
        /// do nothing.
        /// </summary>
        private void on_complete(SceneInput input, Context ctx)
        {
            if (input.runner != null)
                input.runner.processNext.RemoveListener(process_next);
            ctx.status = CompStatus.COMPLETE;
            ctx.runner = null;
        }


        private class Context : BTContext
        {
            internal SceneActRunnerBase runner;
            /// <summary>
            /// Clearing the runner on clean keeps a reused context from driving a runner left over
            /// from an earlier run.
            /// </summary>
            protected override void Clean()
            {
                base.Clean();
                runner = null;
            }
        }

    }


}
