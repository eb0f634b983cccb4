/*
 * Plays the configured Normal act tree for an action type, possibly continuing a paused run kept
 * in the model's action collection. When the tree is missing, the IgnoreMode setting decides
 * whether to throw or to report a fixed status. Each update ticks the runner until it is done.
 * When the node stops early, trees whose backMode has the Cache flag are paused and stored with
 * the model's position so a later start resumes them. All other trees are exited.
 */
using System;
using game.ai.entity;
using game.ai.scenetree;
using game.manager;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_RunActionTree : CpxAction
    {
        public ActionType mode;
        public IgnoreMode ignore;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx   = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            var sets  = model.actionCollection;
            // The out parameter stores the found source directly in the context, where OnStop uses
            // its backMode later.
            if (!sets.TryGet(mode, ActionPhase.Normal, out ctx.source))
            {
                switch (ignore)
                {
                    case IgnoreMode.NotIgnore: throw new Exception($"{model.name} Act Tree {mode} lost");
                    case IgnoreMode.FailureAsNone:
                        ctx.status = CompStatus.FAILURE;
                        return;
                    case IgnoreMode.SuccessAsNone:
                        ctx.status = CompStatus.COMPLETE;
                        return;
                    case IgnoreMode.RunningAsNone:
                        // With RunningAsNone there is no runner, so move_next returns early every
                        // update and the node stays Running until it is stopped.
                        ctx.status = CompStatus.RUNING;
                        return;
                    default: throw new ArgumentOutOfRangeException();
                }
            }

            ctx.status = CompStatus.RUNING;
            // A runner cached by an earlier stop of this same source is resumed instead of
            // starting a new one.
            var record = sets.GetCachedRunner(ctx.source);

            if (record != null) { resume_tree(ctx, record); }
            else { start_tree(ctx, model); }
        }

        private static void start_tree(Context ctx, IEntity model)
        {
            var src = ctx.source;
            if (src.root == null) { throw new Exception($"{model.name} AI:Run Scene Comp {ctx.source} lost"); }

            ctx.runner = new SceneActRunner_Normal(src.root);
            ctx.runner.SetEntity(model);
            ctx.runner.Enter();
        }

        private static void resume_tree(Context ctx, TreeActCache record)
        {
            ctx.runner = record.runner;
            ctx.runner.Resume();
        }

        private static void move_next(Context ctx, double now)
        {
            if (ctx.status != CompStatus.RUNING) { return; }

            if (ctx.runner == null) { return; }
            ctx.runner.Tick(now);
            // Checked again after Tick: remove_runner and Clean both null this field, and Done
            // must not be read on null.
            if (ctx.runner == null) { return; }

            if (ctx.runner.Done)
            {
                ctx.runner.Exit();
                ctx.runner = null;
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);

            move_next(ctx, input.now);

            return ctx.status.Get();
        }

        private static void remove_runner(Context ctx, IModelEntity model)
        {
            // Nothing is cached or exited when the tree was missing or has already finished.
            if (ctx.runner == null) { return; }

            // Trees without the Cache flag are exited outright. Cached ones are paused, not
            // exited, so resume_tree can continue them.
            if ((ctx.source.backMode & BackMode.Cache) == 0) { ctx.runner.Exit(); }
            else
            {
                ctx.runner.Pause();
                var record = new TreeActCache
                             {
                                 position = model.position
                               , runner   = ctx.runner
                             };
                model.actionCollection.CacheRunner(ctx.source, record);
            }

            ctx.runner = null;
        }

        protected override void OnStop(CpxInput input, CpxOutput output)
        {
            var ctx   = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            remove_runner(ctx, model);
        }

        private sealed class Context : RpxContext
        {
            internal SceneActRunner_Normal runner;
            internal SourceScene source;

            /// <summary>
            /// Clean only drops references; the runner is ended or cached in OnStop, not here.
            /// </summary>
            protected override void Clean()
            {
                source       = null;
                this.runner = null;
                base.Clean();
            }
        }

        /// <summary>
        /// Chooses what a missing tree means: an exception, or a fixed Failure, Success or Running
        /// status.
        /// </summary>
        public enum IgnoreMode
        {
            NotIgnore,
            FailureAsNone,
            SuccessAsNone,
            RunningAsNone,
        }
    }
}
