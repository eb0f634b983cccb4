/*
 * Lends several target entities to cutscene act runners at once and waits until all of them
 * finish. OnStart resolves each TargetObject relative to the host, attaches a SceneActRunner_Actor
 * to every model entity found and keeps the returned runners in one list. process_next sends each
 * advance request to every runner. OnUpdate succeeds once none of them is still running, or at
 * once in quick mode. Pause, resume and stop act on the whole list.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.debug;
using System.Collections.Generic;
using game.scene;

namespace game.ai.scenetree
{
    public sealed class ScenePlot_TargetActorGroup : SceneActBase
    {
        public TargetObject[] targets;
        public bool lockHost;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            // The list is cleared first so that runners from an earlier run are not driven again.
            ctx.runner.Clear();
            for (int i = 0;i < targets.Length; i++)
            {
                if (!targets[i].TryGet(input.host, out var o) || !(o is IModelEntity))
                {
                    // A missing target is logged and skipped rather than ending the node. The
                    // Error set here is overwritten below: by Working if any target was attached,
                    // or by Complete if none was.
                    ctx.status = CompStatus.FAILURE;
                    var sceneName = SceneManager.current.name;
                    GlobalLogger.Error($"No Target find at {sceneName} {targets[i].mode} {targets[i].id}");
                    continue;
                }
                var entity = (IModelEntity)o;
                var  rightToMove = entity.isHost && lockHost;
                var runner = new SceneActRunner_Actor(input.root, this, rightToMove);
                ctx.runner.Add(entity.Attach(runner));
                runner.SetPlot(input.plot);
            }   
            // With no attached runners there is nothing to wait on, so the node completes without
            // subscribing.
            if(ctx.runner.Count>0)
            {
                ctx.status = CompStatus.RUNING;
                input.runner.processNext.AddListener(process_next);
            }
            else
            {
                ctx.status = CompStatus.COMPLETE;
            }
            
        }
        private void process_next(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            for(int i = 0; i <ctx.runner.Count; i++)
            {
                ctx.runner[i].ProcessNext();
            }
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                // isOver turns true when any runner is not Done. Example: with three runners where
                // only the second is still busy, it becomes true and the node stays Working.
                var isOver = false;
                for (int i = 0; i<ctx.runner.Count; i++)
                {
                    // In quick mode every runner is told to finish and its Done check is skipped,
                    // so isOver stays false and the node completes on this update.
                    if(input.mode == ProcessMode.Quick)
                    {
                        ctx.runner[i].QuickComplete();
                        continue;
                    }
                    if(!ctx.runner[i].Done)
                        isOver = true;
                }    
                if(!isOver) on_complete(input, ctx);
            }
            return ctx.status != CompStatus.RUNING ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
        protected override void OnPause(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.runner != null)
            {
                for (int i = 0; i < ctx.runner.Count; i++)
                {
                    ctx.runner[i].Pause();
                }
            }
        }
        protected override void OnResume(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            for (int i = 0; i < ctx.runner.Count; i++)
            {
                ctx.runner[i].Resume();
            }
        }
        /// <summary>
        /// Both completion and OnStop come here. Removing the listener stops advance requests, and
        /// clearing the list ends this node's hold on the runners.
        /// </summary>
        private void on_complete(SceneInput input, Context ctx)
        {
            if (input.runner != null)
                input.runner.processNext.RemoveListener(process_next);
            ctx.status = CompStatus.COMPLETE;
            ctx.runner.Clear();
        }
        protected override void OnStop(SceneInput input, SceneOutput output)
        {
            on_complete(input, GetContext<Context>(input));
        }
        private class Context : BTContext
        {
            internal readonly List<SceneActRunnerBase> runner = new List<SceneActRunnerBase>();
            protected override void Clean()
            {
                base.Clean();
                runner.Clear();
            }
        }

    }


}
