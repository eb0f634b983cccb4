/*
 * Tests once, on start, whether the next queued attack exists and is ready, and stores success
 * when that answer equals compare, failure otherwise. Updates replay the stored result, so later
 * changes to the queue are not seen until the node starts again.
 */
using game.ai.entity;
using game.ai.machine;
using game.ai.runner;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_HasAttackVO : CpxAction {
        public bool compare;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var entity = input.GetEntity<IModelEntity>();
            var ctx = GetContext<RpxZero>(input);
            var vo = entity.attackCollection.next;
            // A missing next entry counts as not ready.
            var check = vo != null && vo.ready;
            ctx.status = check == compare ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => GetContext<RpxZero>(input).status.Get();
    }
}
