/*
 * Fire-effect action that shows a skill-name effect for the host and completes at once. It does
 * nothing at low display quality or when the prefab address resolves to an empty GUID. Otherwise
 * it builds an Action_SkillName with the host id, the resolved asset and the duration, and
 * executes it.
 */
namespace dl.ai.fx
{
    using pure.assetdb;
    using game.ai.entity;
    using game.ai.firefx;
    using pure.behavior;
    using pure.database.tree;
    using pure.utils.mathTools;

    public sealed class FireFxAct_SkillName: FirefxAction
    {
        public string prefab;
        public float duration;
        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            var c = GetContext<DefaultContext>(input);
            // Done is set first, so every early return still completes the node.
            c.status = CompStatus.COMPLETE;
            if (input.ctrl.enirorment.display == FireDisplay.Low)
            {
                return;
            }   
            var host = input.host;
            var asset = AssetUtils.AddressToGUID<UnityEngine.GameObject>(prefab);
            if (asset.Empty())
            {
                return;
            }
            var action = new Action_SkillName()
            {
                id = host.id,
                prefab = asset,
                duration = duration,
            };
            action.Execute();
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
