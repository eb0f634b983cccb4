/*
 * Drives a helper's follow coefficient while its follow host is dead. Once the host has been alive
 * for one second, it moves the helper back and ends. Each tick check_dead runs first. Only while
 * the status stays Running does tick map the host distance through the FollowDistance bands in
 * get_setting. After the band's standTime delay, it writes the band index to the ASSIST_CEOFF
 * machine parameter.
 */
using game.ai.client;
using game.ai.entity;
using game.mono.data;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.utils.debug;
using UnityEngine;

namespace game.ai.machine {
    public class AIAct_AssistFollowDead : CpxAction {
        /// <summary>
        /// ceoff is the index last written to the parameter, and nextCeoff is the index waiting out
        /// its standTime until timeToMovenext. backTime is when a revived host counts as back.
        /// </summary>
        class Context : RpxContext {
            internal double                timeToMovenext;
            internal IModelEntity          target;
            internal int                   nextCeoff;
            internal int                   ceoff;
            internal FollowDistance[]      followDistance;
            internal double                backTime;
            internal bool                  backAlive;

            protected override void Clean() {
                target         = null;
                nextCeoff      = -1;
                ceoff          = -1;
                timeToMovenext = 0;
                followDistance = null;
                backAlive      = false;
                backTime       = 0;
            }
        }
        protected override void OnStart(CpxInput input, CpxOutput output) {
            var model  = input.GetEntity<IModelEntity>();
            var target = model.targets.Get(TargetType.Follow);
            var ctx    = GetContext<Context>(input);

            ctx.followDistance = model.data.assist.determindDistance;
            if (ctx.followDistance == null)
                throw new System.Exception(
                    $"{model} [{model.name}],Assist_Data is null");
            ctx.nextCeoff = -1;
            ctx.ceoff     = -1;
            ctx.timeToMovenext = 0;
            ctx.target         = target;
            ctx.status         = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) {
            var ctx = GetContext<Context>(input);
            check_dead(ctx, input);
            if (ctx.status == CompStatus.RUNING)
                tick(ctx, input);
            return ctx.status.Get();
        }

        void check_dead(Context ctx, CpxInput input) {
            var model = input.GetEntity<IModelEntity>();
            // Nothing happens here while the host is absent or dead; the return path begins only
            // once it is alive again.
            if (ctx.target == null || ctx.target.mode == ActionMode.Dead)
                return;
            if (!ctx.backAlive) {
                ctx.backAlive = true;
                // The one-second grace period starts the first tick the host is seen alive. It is
                // not reset if the host dies again, so a second revival skips it.
                ctx.backTime  = input.now + 1f;
            }
            if (input.now < ctx.backTime)
                return;
            //回身找到自己的位置
            var dst     = model.data.assist.CalcPosition(model, ctx.target);
            var setting = ctx.followDistance[ctx.followDistance.Length-1]; //取最大index
            //如果距离太远就取消自己的辅助状态,
            if ((dst-model.position).magnitude >= setting.distance) {
                var sender = model.GetAttach<Aux_ServerInfoSender>();
                if (sender != null)
                    sender.SuddenMove(dst, ctx.target.orientation);
                input.control
                       .GetParam()
                       .SetInt(AIMachineParameter.ASSIST_CEOFF, 0);
            }
            ctx.status = CompStatus.COMPLETE;
        }

        void tick(Context ctx, CpxInput input) {
            var model = input.GetEntity<IModelEntity>();
            if (ctx.target == null)
                ctx.target = model.targets.Get(TargetType.Follow);
            if (ctx.target == null) {
                GlobalLogger.Error($"{model.name} target lost");
                return;
            }
            var now = input.now;
            get_setting(model,ctx, out int index, out FollowDistance setting);
            // Band 1 is raised to band 2 when a band 2 exists. With bands at 3, 6 and 10, a gap of
            // 4 selects band 2 and its standTime.
            if (index == 1 && ctx.followDistance.Length > 2) {
                index   = 2;
                setting = ctx.followDistance[index];
            }
            // A new band restarts the wait. Because nextCeoff starts at -1, the first tick always
            // starts one.
            if (index != ctx.nextCeoff) {
                ctx.timeToMovenext = now + setting.standTime;
                ctx.nextCeoff      = index;
            }
            if (ctx.ceoff != ctx.nextCeoff) {
                // Band 0 is written at once; other bands only after standTime has passed with the
                // band unchanged.
                if (now >= ctx.timeToMovenext
                 || ctx.nextCeoff == 0) {
                    input.control
                           .GetParam()
                           .SetInt(AIMachineParameter.ASSIST_CEOFF, index);
                    ctx.ceoff = ctx.nextCeoff;
                }
            }
        }

        static void get_setting(IMovable self,Context ctx, out int index,
            out FollowDistance setting) {
            // The first band whose distance covers the gap wins. With bands 3, 6 and 10 and a gap
            // of 12, none match, so index and setting both end on the last band.
            var d = ctx.target.DistanceTo(self);
            index = 0;
            for (var i = 0; i < ctx.followDistance.Length; i++) {
                var std = ctx.followDistance[i];
                index = i;
                if (std.distance >= d) {
                    setting = std;
                    return;
                }
            }
            setting = ctx.followDistance[ctx.followDistance.Length - 1];
        }
    }
}
