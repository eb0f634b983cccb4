/*
 * Teleports the entity through the teleport unit found under its position by passing that unit's
 * id to the scene manager. Start throws when no unit is found. Otherwise the context is left
 * RUNNING, while each update reports FAILURE.
 */
using game.ai.auxliliary;
using game.ai.entity;
using game.mono.mono;
using game.physic;
using pure.stateMachine.machine;
using game.scene;
using pure.behavior;
using pure.database.tree;

namespace game.ai.machine
{
    public class HostAct_TeleportScene : CpxAction
    {
        #region methods

        #region init

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            if (!Teleport_Dll.TryGetTeleportUnderPosition(model, out var unit))
            {
                throw new System.Exception($"{model.name} found no teleport");
            }

            SceneManager.Teleport(unit.id);
            base.GetContext<RpxZero>(input).status = CompStatus.RUNING;
        }

        #endregion

        #region run
        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Failure;
        }
        #endregion

        #endregion
    }
}
