/*
 * Sets an entity up as a client-controlled pet when the node starts, and reports Success on every
 * update. The data and physics auxiliaries are attached only when missing, while the local
 * receiver and a sender tagged with the pet source are attached on every start. The entity becomes
 * a pet NPC with client authority, takes its physic mode from the scene root and is led by client
 * AI.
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
    public class AIAct_ClientPet : CpxAction
    {
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
            var model = input.GetEntity<IModelEntity>();
            if (model.GetAttach<IAux_Data>() == null)
            {
                model.Attach(new Aux_ClientPet());
            }
            if (model.GetAttach<IAuxPhysic>() == null)
            {
                model.Attach(new game.ai.auxliliary.Aux_Physic());
            }
            model.operation.mode = OperateAuthority.Client;
            model.Attach(new Aux_ServerInfoReceiverLocal());
            model.Attach(new Aux_ServerInfoSender()
            {
                source = "Data_Pet"
            });
            model.npcType = NpcType.Pet;
            model.entityType = EntityType.Npc;
            var root = SceneCenter.root;
            model.physicStatus = (PhysicStatus)root.pmode;
            // No Aux_AutoMode is attached here, so ClientCon_IsAutoMode reads false for a pet set
            // up only by this node.
            model.aiLeader = AILeading.ByClient;
            model.shaderCollection.main.occlusion = false;
        }



        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
