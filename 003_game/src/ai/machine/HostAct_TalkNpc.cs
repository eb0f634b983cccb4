/*
 * Starts a conversation with the entity's current target by passing its id to the Lua TalkNpc
 * bridge, then succeeds at once. A current target must be set, because its id is read without a
 * check.
 */
using game.ai.entity;
using game.lua;
using pure.stateMachine.machine;
using pure.behavior;

namespace game.ai.machine
{
    public class HostAct_TalkNpc : CpxAction
    {
        #region methods

        #region init

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var model = input.GetEntity<IModelEntity>();
            var tar = model.targets.Get(TargetType.Current);
            BridgeCallLua.TalkNpc(tar.id);
            base.GetContext<RpxZero>(input).status = pure.database.tree.CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }

        #endregion

        #endregion
    }
}
