/*
 * Action that stays running while the entity's current target stays the same, undisposed and
 * within the NPC's chase range, and fails as soon as any of these stops holding. OnStart captures
 * the current target into a per-run context, failing at once if there is none; each OnUpdate
 * rechecks it through check.
 */
using game.ai.entity;
using game.mono.data;
using game.mono.range;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.utils.debug;

namespace game.ai.machine
{
    public sealed class AIAct_WaitTargetRebirth : CpxAction
    {
        private sealed class Context : RpxContext
        {
            internal IModelEntity target;
            /// <summary>
            /// Drops the captured target when the context is cleaned, so the context keeps no
            /// reference to that entity.
            /// </summary>
            protected override void Clean()
            {
                target = null;
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            Context      ctx     = GetContext<Context>(input);
            IModelEntity self = input.GetEntity<IModelEntity>();
            ctx.target = self.targets.Get(TargetType.Current);
            if (ctx.target == null)
            {
                GlobalLogger.Error("target is null");
                ctx.status = CompStatus.FAILURE;
                return;
            }
            ctx.status = CompStatus.RUNING;
        }

        private static void check(Context ctx, IModelEntity model)
        {
            // Once failed the status is final; checks only run while still running.
            if(ctx.status != CompStatus.RUNING) return;
            // For entities without NPC data none of the checks apply and the action keeps running.
            if (!(model.data is Aux_Npc data))
            {
                return;
            }

            // Switching to another current target ends the wait.
            if (model.targets.Get(TargetType.Current) != ctx.target)
            {
                ctx.status = CompStatus.FAILURE;
                return;
            }

            if (ctx.target.isDisposed)
            {
                ctx.status = CompStatus.FAILURE;
                return;
            }
            if (!data.InRange(ctx.target, NpcRangeUsage.Chase, false))
            {
                ctx.status = CompStatus.FAILURE;
            }
        }
        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context ctx     = GetContext<Context>(input);
            IModelEntity self = input.GetEntity<IModelEntity>();
            check(ctx, self);
            return ctx.status.Get();
        }
    }
}
