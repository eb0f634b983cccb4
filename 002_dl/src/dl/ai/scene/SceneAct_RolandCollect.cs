/*
 * Runs a timed settlement phase in the scene and drives a Lua table through its optional show,
 * tick and close functions. OnStart resolves the script and calls show. OnUpdate ends the phase
 * early when the followed entity attacks, dashes, dies or is on its break frame. Otherwise it
 * feeds elapsed time to tick and calls close when the duration is up. OnStop calls close with a
 * zero argument, and Context.Clean disposes every Lua reference so a reused context holds none.
 */
namespace dl.ai.scene
{
    using System;
    using dl.server;
    using game.ai.entity;
    using game.ai.scenetree;
    using game.manager;
    using game.mono.data;
    using pure.behavior;
    using pure.database.tree;
    using pure.lua;
    using pure.stateMachine;
    using UnityEngine;
    using XLua;

    /// <summary>
    /// 结算普通动作
    /// </summary>
    public sealed class SceneAct_RolandCollect : SceneActBase
    {
        private sealed class Context : BTContext
        {
            internal double due;
            internal double start;
            internal LuaTable lua;
            internal LuaFunction show;
            internal LuaFunction tick;
            internal LuaFunction close;

            protected override void Clean()
            {
                base.Clean();
                due = 0;
                if (show)
                {
                    show.Dispose();
                }
                if (tick)
                {
                    tick.Dispose();
                }
                if (close)
                {
                    close.Dispose();
                }
                if (lua)
                {
                    lua.Dispose();
                }
                show = tick = close = null;
                lua = null;
            }
        }

        /// <summary>
        /// 结算持续时长
        /// </summary>
        public float duration;

        public string lua;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.status = CompStatus.RUNING;
            // due is set only here, so the phase length counts from OnStart even when the
            // displayed start time is reset later.
            ctx.due = input.now + duration;
            ctx.start = input.now;
            ctx.lua = LuaManager.Require<LuaTable>(this.lua);
            if (ctx.lua)
            {
                ctx.lua.TryGet("show", out ctx.show);
                ctx.lua.TryGet("tick", out ctx.tick);
                ctx.lua.TryGet("close", out ctx.close);
            }
            if (ctx.show)
            {
                // The table itself is passed as the first argument, so the Lua functions receive
                // it as self.
                ctx.show.Action(ctx.lua);
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            OperationVO operation = default;
            if (ctx.status == CompStatus.RUNING)
            {
                var followTargetEntity = SceneCenter.followTarget as IModelEntity;
                // Any one of these conditions ends the phase without OnUpdate calling close.
                if (followTargetEntity != null && (
                    followTargetEntity.operation.TryGet(OperationCode.Fire, out operation) ||
                    followTargetEntity.operation.TryGet(OperationCode.Dash, out operation) ||
                    followTargetEntity.mode == ActionMode.Dead||
                    MathF.Abs(followTargetEntity.hitCollection.breakFrame - followTargetEntity.time.frame) <= 1))       //时停期间存在帧数差
                {
                    ctx.status = CompStatus.COMPLETE;
                }
            }

            // While the settlement panel is not shown for this host, start follows now, so the
            // offset passed to tick stays at zero. Example: duration 5 started at 10 and shown
            // from 12 ends at 15, after tick offsets of up to about 3.
            if (ctx.status == CompStatus.RUNING)
            {
                //结算时间面板
                if (!RolandThroneBridge.ShowCollect(input.host.id))
                {
                    ctx.start = input.now;
                }
                var offset = input.now - ctx.start;
                if (input.now >= ctx.due)
                {
                    ctx.status = CompStatus.COMPLETE;
                    if (ctx.close)
                    {
                        var bridge = RolandThroneBridge.instance;
                        if (bridge == null)
                        {
                            ctx.close.Action(ctx.lua);
                        }
                        else
                        {
                            var entityL = bridge.entityL;
                            var entityR = bridge.entityR;
                            // A missing left or right entity is passed as id 0.
                            var idL = entityL != null ? entityL.id : 0;
                            var idR = entityR != null ? entityR.id : 0;
                            ctx.close.Action(ctx.lua, input.host.id, idL, idR);
                        }
                    }
                }
                else
                {
                    if (ctx.tick)
                    {
                        ctx.tick.Action(ctx.lua, offset, duration);
                    }
                }
            }

            return ctx.status.Get();
        }

        /// <summary>
        /// close is called with a trailing 0 whenever it exists, however the phase ended.
        /// </summary>
        protected override void OnStop(SceneInput input, SceneOutput output)
        {
            base.OnStop(input, output);
            var ctx = GetContext<Context>(input);
            if (ctx.close)
            {
                ctx.close.Action(ctx.lua, 0);
            }
        }
    }
}
