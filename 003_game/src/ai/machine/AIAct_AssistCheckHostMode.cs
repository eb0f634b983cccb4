/*
 * Waits until the unit's follow host is missing or disposed, or is in the Dead, Idle, Run or
 * Vertigo mode. It reports Running until then and OK once that holds, keeping the state in a
 * per-input RpxZero context.
 */
using game.ai.entity;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_AssistCheckHostMode : CpxAction {
        protected override void OnStart(CpxInput input, CpxOutput output) {
            var model = input.GetEntity<IModelEntity>();
            var ctx   = GetContext<RpxZero>(input);
            // The host is checked once at start, so the action can succeed on its first tick
            // without waiting.
            ctx.status = check(model) ? CompStatus.COMPLETE : CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            // Once the status is OK the host is not checked again, so a later mode change never
            // returns the action to Running.
            if ((ctx.status == CompStatus.RUNING)
             && check(input.GetEntity<IModelEntity>()))
                ctx.status = CompStatus.COMPLETE;
            return ctx.status.Get();
        }

        static bool check(IModelEntity model) {
            var host = model.targets.Get(TargetType.Follow);
            if (host == null || host.isDisposed)
                return true;
            var mode = host.mode;
            if (mode == ActionMode.Dead)
                return true;
            if (mode == ActionMode.Idle)
                return true;
            if (mode == ActionMode.Run)
                return true;
            if (mode == ActionMode.Vertigo)
                return true;

            return false;
        }
    }
}
