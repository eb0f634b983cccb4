/*
 * Scene-tree action that runs a timed collect phase driven by a Lua module. OnStart sets a due
 * time duration after now, requires the module named by lua, stores its show, tick and close
 * functions in the per-tree Context and calls show with the host id. OnUpdate ends the phase early
 * when the follow target fires, dies or reaches a break frame. Otherwise it calls tick on each
 * update until the due time, then calls close with the host id. OnStop always calls close with 0,
 * and Context.Clean disposes the Lua references.
 */
using game.ai.entity;
using game.ai.scenetree;
using game.manager;
using game.mono.data;
using pure;
using pure.behavior;
using pure.database.tree;
using pure.lua;
using System;
using XLua;

namespace dl.ai.scene
{
    public sealed class SceneAct_GuildSiegeCollect : SceneActBase
    {
        public float duration;
        public string lua;

        class Context : BTContext
        {
            public double due;
            public double start;
            public LuaTable lua;
            public LuaFunction show;
            public LuaFunction tick;
            public LuaFunction close;

            /// <summary>
            /// Disposes each Lua reference and nulls it, so a reused context starts with no
            /// functions and a zero due time.
            /// </summary>
            protected override void Clean() {
                base.Clean();
                due = 0;
                if (show) show.Dispose();
                if (tick) tick.Dispose();
                if (close) close.Dispose();
                if (lua) lua.Dispose();
                show = tick = close = null;
                lua = null;
            }
        }

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            context.status = CompStatus.RUNING;
            context.due = input.now + duration;
            context.start = input.now;
            context.lua = LuaManager.Require<LuaTable>(lua);

            // A missing module leaves all three functions null, and every later call on them is
            // skipped.
            if (context.lua)
            {
                context.lua.TryGet("show", out context.show);
                context.lua.TryGet("tick", out context.tick);
                context.lua.TryGet("close", out context.close);
            }

            if (context.show)
            {
                context.show.Action(context.lua, input.host.id);
            }
        }
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            if (context.status == CompStatus.RUNING)
            {
                var host = SceneCenter.followTarget as IModelEntity;
                if (host != null)
                {
                    OperationVO operation = default;
                    // Any of these conditions ends the phase: COMPLETE is set without calling
                    // close here, which leaves close to OnStop. A break frame counts if it lies
                    // within one frame of the current frame.
                    if (host!=null && 
                        (host.operation.TryGet(OperationCode.Fire, out operation)
                        || host.operation.TryGet(OperationCode.Fire, out operation) 
                        || host.mode == ActionMode.Dead
                        || MathF.Abs(host.hitCollection.breakFrame - host.time.frame)<=1))
                    {
                        context.status = CompStatus.COMPLETE;
                    }
                }
            }
            

            if (context.status == CompStatus.RUNING)
            {
                // For example, start 10 and duration 5 give due 15. At now 12, tick receives
                // runtime 2 and duration 5; at now 15 the phase completes and close runs.
                var runtime = input.now - context.start;
                if (input.now < context.due)
                {
                    if (context.tick)
                        context.tick.Action(context.lua, runtime, duration);
                }
                else
                {
                    context.status = CompStatus.COMPLETE;
                    if(context.close)
                        context.close.Action(context.lua, input.host.id);
                }
            }

            return context.status.Get();
        }

        protected override void OnStop(SceneInput input, SceneOutput output)
        {
            base.OnStop(input, output);
            var context = GetContext<Context>(input);
            if(context.close)
                context.close.Action(context.lua, 0);
        }
    }
}
