/*
 * Holds the node in running until the entity's buff state gives the wanted answer, then succeeds;
 * it never fails. OnStart and OnUpdate share one check, so a condition already met at start
 * succeeds without waiting for an update.
 */
using game.ai.entity;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_BlockOnBuff : CpxAction {
        public BuffControlMode mode;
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
            if (has_buff(model) == check) ctx.status = CompStatus.COMPLETE;
        }

        /// <summary>
        /// For Normal the whole buffMode must equal Normal; any other mode is a flag mask that
        /// passes when any bit is shared, so mode A|B against buffMode B is true.
        /// </summary>
        bool has_buff(IModelEntity model)
            => mode == BuffControlMode.Normal ? model.buffMode == BuffControlMode.Normal : (model.buffMode & mode) != 0;
    }
}
