/*
 * Waits until an NPC host's rebirth time, counted from when it entered the Dead mode. Hosts
 * without NPC data succeed at once.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using game.mono.data;

namespace game.ai.scenetree
{
    public sealed class SceneAct_WaitRebirth : SceneActBase
    {
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.duetime = 0;
            var aux = input.host.data as Aux_Npc;
            if (aux == null) {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            double dt = aux.rebirthDuration;
            if (dt <= 0) {
                // A rebirth duration of zero or less makes the wait endless, because duetime
                // becomes infinity.
                dt = double.PositiveInfinity;
            }
            double delaytime = aux.GetModeTime(ActionMode.Dead);
            if (delaytime <= 0) {
                // When no death time is recorded, the wait is counted from now.
                delaytime = input.now;
            }
            // For example, death at 100 with a rebirthDuration of 5 gives a duetime of 105, and
            // the action succeeds on the first update after 105.
            ctx.duetime = delaytime + dt;
            ctx.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING && input.now > ctx.duetime) {
                ctx.status = CompStatus.COMPLETE;
            }
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        private class Context : BTContext
        {
            internal double duetime;
        }
    }
}
