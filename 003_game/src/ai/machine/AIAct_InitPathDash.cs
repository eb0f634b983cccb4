/*
 * Reports success on start and on every update without touching the entity or the blackboard, so a
 * tree passes straight through this node.
 */
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_InitPathDash : CpxAction {
        public string midePrefab;
        public string endPrefab;
        public float distance;
        public float retryInterval;
        public float retryThreshold;
        public float retryAnge;
        public float arriveDistance;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => BehaviorStatus.Success;
    }
}
