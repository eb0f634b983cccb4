/*
 * Adds a new Aux_Visibility auxiliary to the host entity each time the action starts, then marks
 * the action Done so every update succeeds.
 */
namespace dl.ai.entity
{
    using game.ai.entity;
    using pure.behavior;
    using pure.database.tree;
    using pure.stateMachine.machine;

    public class AIAct_AddVisibilityAux: CpxAction
    {
        public VisibleSetting setting;
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var host = input.GetEntity<IModelEntity>();
            var c = GetContext<RpxZero>(input);
            c.status = CompStatus.COMPLETE;
            var aux = new Aux_Visibility();
            host.Attach(aux);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
