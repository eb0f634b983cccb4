/*
 * Marks an entity as fed by server data. On start it attaches a server-info receiver and a
 * server-data auxiliary and sets the configured entity type, and only players are made focusable.
 * Updates always return Success.
 */
using game.ai.client;
using game.ai.entity;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using UnityEngine;

namespace game.ai.machine
{
    public class AIAct_FollowPosition : CpxAction
    {
        public EntityType type;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
            GetContext<RpxZero>(input).status = CompStatus.COMPLETE;

            var model = input.GetEntity<IModelEntity>();
            // There is no presence check, so each start attaches another receiver and data
            // auxiliary.
            model.Attach(new Aux_ServerInfoReceiver());
            model.Attach(new Aux_ServerData());
            model.entityType = type;

            if (type == EntityType.Player)
            {
                model.focusable = true;
            }

        }



        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
