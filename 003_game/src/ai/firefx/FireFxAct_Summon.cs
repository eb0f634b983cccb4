/*
 * Tree action that attaches an Aux_SummonNpc to the host, passing the run's root and this node,
 * whose fields hold the summon settings. The node succeeds at once; the summoning then runs in
 * that auxiliary, not in this node.
 */
using game.ai.entity;
using pure.behavior;
using pure.database.tree;

namespace game.ai.firefx
{
    public sealed class FireFxAct_Summon : FirefxAction
    {
        public string prefab;
        public string machine;
        public int qty;
        public UnityEngine.Vector2 distanceRange;
        public UnityEngine.Vector2 angleRange;
        public float duration;
        public bool symbiosis;
        protected override void OnStart(FireFxInput input, FireFxOutput output)
        {
            input.host.Attach(new Aux_SummonNpc(input.host,this,input.root));
            var context = GetContext<DefaultContext>(input);
            context.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(FireFxInput input, FireFxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
