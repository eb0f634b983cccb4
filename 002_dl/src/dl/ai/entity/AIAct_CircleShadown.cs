/*
 * Gives the host entity a circle shadow with the configured material and radius, then completes at
 * once. The renderer is attached only when the host has none, so repeated starts keep the first
 * shadow and its original settings.
 */
namespace dl.ai.entity
{
    using game.ai.entity;
    using pure.behavior;
    using pure.database.tree;
    using pure.stateMachine.machine;

    public class AIAct_CircleShadown: CpxAction
    {
        public string material;
        public float radius;
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var host = input.GetEntity<IModelEntity>();
            var c = GetContext<RpxZero>(input);
            c.status = CompStatus.COMPLETE;
            var shown = host.GetAttach<CircleShadowRenderer>();
            if (shown == null)
            {
                var view = new CircleShadowRenderer(material, radius);
                host.Attach(view);
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
