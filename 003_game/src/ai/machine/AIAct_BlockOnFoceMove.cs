/*
 * Keeps the node running until the entity's forced-movement state equals check, then reports
 * success; it has no failure path. The check runs once at start, so a state that already matches
 * succeeds immediately, and after that it runs on each update while the node is still running.
 */
using game.ai.entity;
using game.ai.machine;
using game.ai.runner;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_BlockOnFoceMove : CpxAction {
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
            if (is_moving(model) == check) ctx.status = CompStatus.COMPLETE;
        }

        /// <summary>
        /// An entity with no operation receiver counts as not moving, so with check false it
        /// succeeds at once.
        /// </summary>
        static bool is_moving(IModelEntity en) {
            var r = en.operation.receiver;
            return r != null && r.forceMoving;
        }
    }
}
