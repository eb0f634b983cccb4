/*
 * Records where a path search starts and ends: the entity's current position and the point stored
 * under BB_DESTINY. The pair is saved as PathSourceData under BB_PATH_SOURCE_DATA, the key
 * AIAct_PathFinder reads, and the node succeeds at once.
 */
using game.ai.entity;
using game.ai.machine;
using game.ai.machine.vo;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using game.physic;
using UnityEngine;

namespace game.ai.machine {
    public class AIAct_PathSourcePickup : CpxAction {
        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;
            input.blackboard.TryGet<Vector3>(AIMachineParameter.BB_DESTINY, out var destiny);
            var vo = new PathSourceData() {
                start = input.GetEntity<IModelEntity>().position,
                destiny = destiny
            };
            input.blackboard.Set(AIMachineParameter.BB_PATH_SOURCE_DATA, vo);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => BehaviorStatus.Success;
    }
}
