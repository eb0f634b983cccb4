/*
 * Sets an entity up once as the local host player when the node starts, then reports Success on
 * every update. It initialises scene input for ioType and attaches the data, physics and
 * drop-collection auxiliaries only when they are missing. It always attaches the local receiver
 * and a sender, gives the entity client authority and copies the physic mode from the scene root.
 * When ai is ByClient an Aux_AutoMode is attached as well, and ClientCon_IsAutoMode reads it.
 */
using game.ai.client;
using game.ai.entity;
using game.manager;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine
{
    public class AIAct_ClientHost : CpxAction
    {
        public AILeading ai;
        public SceneIOType ioType;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            // The context halts at once because the setup is one-shot, and OnUpdate returns
            // Success without reading it.
            GetContext<RpxZero>(input).status = CompStatus.COMPLETE;

            var model = input.GetEntity<IModelEntity>();
            SceneIO.Init(model, ioType);

            // These presence checks stop repeated starts from stacking a second data, physics or
            // drop auxiliary. The receiver and sender below have no check, so each start attaches
            // new ones.
            if (model.GetAttach<IAux_Data>() == null)
            {
                model.Attach(new Aux_ClientHost());
            }
            if (model.GetAttach<IAuxPhysic>() == null)
            {
                model.Attach(new game.ai.auxliliary.Aux_Physic());
            }

            if (model.GetAttach<Aux_DropCollection>() == null)
            {
                model.Attach(new Aux_DropCollection());
            }

            model.operation.mode = OperateAuthority.Client;
            model.Attach(new Aux_ServerInfoReceiverLocal());
            model.Attach(new Aux_ServerInfoSender()
            {
                source = "Data_Character"
            });

            var root = SceneCenter.root;
            // pmode is cast straight to PhysicStatus, so the two must share numeric values.
            model.physicStatus = (PhysicStatus)root.pmode;
            model.entityType = EntityType.Host;

            //场景特殊处理
            model.shaderCollection.main.occlusion = false;
            model.name = "HostPlayer";

            model.aiLeader = ai;
            if (ai == AILeading.ByClient)
            {
                model.Attach(new Aux_AutoMode());
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
