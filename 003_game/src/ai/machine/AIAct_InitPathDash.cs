/*
 * Reads the mid and end marker prefabs and, once both are loaded, attaches an Aux_GuideDash with
 * these settings. With either prefab missing from the asset database it succeeds at once.
 */
using game.ai.auxliliary;
using game.ai.entity;
using pure.assetdb;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using UnityEngine;

namespace game.ai.machine {
    public class AIAct_InitPathDash : CpxAction {
        public string midePrefab;
        public string endPrefab;
        public float distance;
        public float retryInterval;
        public float retryThreshold;
        public float retryAnge;
        public float arriveDistance;

        sealed class Context : RpxContext {
            internal IAssetTask<GameObject> mid, end;
        }

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<Context>(input);
            ctx.status = CompStatus.COMPLETE;
            if (!AssetUtils.Contains<GameObject>(midePrefab) || !AssetUtils.Contains<GameObject>(endPrefab)) return;
            ctx.mid = AssetUtils.Read<GameObject>(midePrefab, AssetLife.SceneLife);
            ctx.end = AssetUtils.Read<GameObject>(endPrefab, AssetLife.SceneLife);
            ctx.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING && ctx.mid.isDone && ctx.end.isDone) {
                input.GetEntity<IModelEntity>().Attach(new Aux_GuideDash(ctx.mid.asset, ctx.end.asset, distance, retryInterval, retryThreshold, retryAnge));
                ctx.status = CompStatus.COMPLETE;
            }
            return ctx.status.Get();
        }
    }
}
