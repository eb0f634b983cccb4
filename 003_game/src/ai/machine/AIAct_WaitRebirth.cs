/*
 * Action that keeps an NPC waiting until its rebirth time and then reports failure; entities
 * without NPC data fail at once.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_WaitRebirth : CpxAction
    {
        private sealed class Context : RpxContext
        {
            internal double dueTime;
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            Context ctx           = GetContext<Context>(input);
            IModelEntity    self  = input.GetEntity<IModelEntity>();
            self.targets.Clear();
            if (!(self.data is Aux_Npc data))
            {
                ctx.status = CompStatus.FAILURE;
                return;
            }

            var           deadTime = data.GetModeTime(game.mono.data.ActionMode.Dead);
            // A missing or non-positive dead-mode time falls back to the entity's current time, so
            // the wait starts now.
            if (deadTime <= 0)
            {
                deadTime = self.time.time;
            }
            float duration = data.rebirthDuration;
            // A non-positive rebirth duration means wait forever, as dueTime becomes infinity;
            // e.g. dead at 10 with duration 5 gives dueTime 15.
            if (duration <= 0) duration = float.PositiveInfinity;
            ctx.dueTime = deadTime + duration;
            ctx.status  = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context ctx = GetContext<Context>(input);
            if (input.now >= ctx.dueTime)
            {
                ctx.status = CompStatus.FAILURE;
            }
            return ctx.status.Get();
        }
    }
}
