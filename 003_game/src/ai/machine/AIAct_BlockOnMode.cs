/*
 * Waits in running until the test "entity mode equals the configured mode" matches check, then
 * succeeds and never fails. With check true it blocks until the mode is entered; with check false
 * it blocks until the mode is left.
 */
using game.ai.entity;
using game.ai.machine;
using game.ai.runner;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_BlockOnMode : CpxAction {
        public ActionMode mode;
        public bool check;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.RUNING;
            internal_update(ctx, input.GetEntity<IModelEntity>());
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            if (ctx.status == CompStatus.RUNING) internal_update(ctx, input.GetEntity<IModelEntity>());
            return ctx.status.Get();
        }

        void internal_update(IBTContext ctx, IModelEntity model) {
            // Exact equality only; unlike the buff node, no flag mask is applied.
            if ((model.mode == mode) == check) ctx.status = CompStatus.COMPLETE;
        }
    }
}
