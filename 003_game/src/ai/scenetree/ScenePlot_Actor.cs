/*
 * Lends a model entity to a cutscene act runner for the length of this node and reports when that
 * runner finishes. OnStart picks either the followed target or an NPC looked up by instance id. It
 * attaches a new SceneActRunner_Actor to that entity, binds the current plot and subscribes to the
 * scene runner's processNext event, so each advance request reaches the attached runner. OnUpdate
 * polls the runner and forces quick completion in quick mode. Pause and resume are passed through,
 * and both completion and OnStop remove the listener and drop the runner.
 */
using game.ai.entity;
using game.manager;
using game.mono.data.npc;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.utils.debug;
using pure.utils.memory;
using System;

namespace game.ai.scenetree
{
    public sealed class ScenePlot_Actor : SceneActBase
    {
        /// <summary>
        /// When true the followed target is used and actor is ignored; when false, actor is a Unity
        /// instance id of an NPC object.
        /// </summary>
        public bool host;
        public int actor;
        public bool lockHost;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            IModelEntity entity;
            // Only the host can get move rights, and only when lockHost is set; the NPC branch
            // always leaves this false.
            var rightToMove = false;
            if (host)
            {
                entity = SceneCenter.followTarget as IModelEntity;
                rightToMove = lockHost;
            }
            else
            {
                var npc = GameObjectUtils.InstanceIdToObject<NpcInstance_Dll>(actor);
                if (!npc)
                {
                    // Error is not Working, so OnUpdate reports Success and the tree moves past a
                    // missing NPC instead of waiting on it.
                    ctx.status = CompStatus.FAILURE;
                    GlobalLogger.Error($"GameObject :instanceId ={actor} not found");
                    return;
                }
                entity = npc.entity;
            }
            if (entity == null)
                throw new Exception($"No entity found at host={host}, actor ={actor}");
            var runner = new SceneActRunner_Actor(input.root, this, rightToMove);
            // The runner that Attach returns is the one kept and driven, so later calls go through
            // it rather than through the local instance.
            ctx.runner = entity.Attach(runner);
            ctx.runner.SetPlot(input.plot);
            ctx.status = CompStatus.RUNING;
            // This listener is removed in on_complete; until then every advance request from the
            // scene runner is forwarded to this node's runner.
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
                    if (input.mode == ProcessMode.Quick) actRunner.QuickComplete();
                    if (actRunner.Done) on_complete(input, ctx);
                }
                else
                {
                    // Without a runner there is nothing to wait on, so the node ends.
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
        }

    }


}
