/*
 * Three behavior-tree actions for the host entity. HostAct_InitHost prepares the model once (scene
 * IO, host data and physics attachments, type, name, no occlusion, cleared attacks) and succeeds
 * at once. HostAct_HostExecuted completes or fails by comparing the host data's executed flag with
 * value. HostAct_MarkIOTime stamps the operation time at start and then keeps running.
 */
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;
using game.ai.entity;
using game.manager;
namespace game.ai.machine
{
    public class HostAct_InitHost:CpxAction{
        #region Interface(s)
        
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            IModelEntity model = input.GetEntity<IModelEntity>();
            SceneIO.Init(model, SceneIOType.Default);
            // Host data is attached only when no IAux_Data is present, so an existing data
            // attachment is kept; the physics check below works the same way.
            if (model.GetAttach<IAux_Data>() == null)
            {
                model.Attach(new auxliliary.Aux_Host());
            }

            if (model.GetAttach<IAuxPhysic>() == null)
            {
                model.Attach(new auxliliary.Aux_Physic());
            }

            model.entityType = EntityType.Host;
            model.shaderCollection.main.occlusion = false;
            model.name = "HostPlayer";
            GetContext<RpxZero>(input).status = CompStatus.COMPLETE;
            model.attackCollection.Clear();
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Success;
        }

        #endregion
    }

    /// <summary>宿主操作是否被成功执行</summary>
    public class HostAct_HostExecuted : CpxAction
    {
        #region Interface(s)

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            IModelEntity model = input.GetEntity<IModelEntity>();
            // If model.data is not an Aux_Host, or is null, the cast gives null and executed
            // counts as false.
            auxliliary.Aux_Host host = model.data as auxliliary.Aux_Host;
            bool executed = host != null && host.executed;
            // Example: value false and no host data give executed false, which equals value, so
            // the action completes.
            GetContext<RpxZero>(input).status = executed == value ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return GetContext<RpxZero>(input).status.Get();
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Expected executed flag. The comparison happens once in OnStart, and OnUpdate only
        /// reports its result.
        /// </summary>
        public bool value;

        #endregion


    }
    
    /** mark ai heartbeat cooldown refresh point*/
    public class HostAct_MarkIOTime : CpxAction
    {
        #region Interface(s)

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            GetContext<RpxZero>(input).status = CompStatus.RUNING;
            IModelEntity model = input.GetEntity<IModelEntity>();
            // The time is recorded once at start. OnUpdate only returns Running, so this node
            // never finishes on its own.
            model.operation.lastOptTime = model.time;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            return BehaviorStatus.Running;
        }

        #endregion
    }
}
