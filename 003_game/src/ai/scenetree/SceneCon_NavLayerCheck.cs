/*
 * Tests whether an entity is on the nav layer given by layer and compares that with value. With
 * untilSuccess the step stays Running and tests again on each update until it matches.
 */
using game.ai.entity;
using game.manager;
using game.physic;
using pure.behavior;
using pure.database.tree;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneCon_NavLayerCheck : SceneActBase
    {
        public bool forHost;
        public int layer;
        public bool value;
        public bool untilSuccess;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            if (is_yes(input))
            {
                ctx.status = CompStatus.COMPLETE;
            }
            else
            {
                ctx.status = untilSuccess ? CompStatus.RUNING : CompStatus.FAILURE;
            }
        }

        private bool is_yes(SceneInput input)
        {
            // With forHost, SceneCenter's follow target is checked instead of the scene host,
            // using an explicit cast to IModelEntity.
            var en = forHost ? (IModelEntity)SceneCenter.followTarget : input.host;
            if (en == null) return false;
            // This is evaluated as (navLayer == layer) == value, so value=false passes when the
            // entity is on any other layer.
            return en.navLayer == layer == value;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);

            if (ctx.status == CompStatus.RUNING && is_yes(input))
            {
                ctx.status = CompStatus.COMPLETE;
            }

            return ctx.status.Get();
        }
    }
}
