/*
 * Attaches a guide arrow auxiliary built from the prefab name, interval, threshold and angle to
 * the entity. The node succeeds whether or not it attaches anything: when the prefab is missing
 * from the asset database it logs an error and returns, so the entity gets no guide.
 */
using game.ai.auxliliary;
using game.ai.entity;
using pure.assetdb;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.utils.debug;
using UnityEngine;

namespace game.ai.machine {
    public class AIAct_InitPathGuide : CpxAction {
        public string prefab;
        public float interval;
        public float threshold;
        public float angel;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<RpxZero>(input);
            ctx.status = CompStatus.COMPLETE;
            if (!AssetUtils.Contains<GameObject>(prefab)) {
                GlobalLogger.Error($"Guide Prefab {prefab} lost");
                return;
            }

            var entity = input.GetEntity<IModelEntity>();
            entity.Attach(new Aux_GuideArrow(prefab, interval, threshold, angel));
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) => BehaviorStatus.Success;
    }
}
