/*
 * Holds an entity's sensing settings. On entry it loads the action list from its source data into
 * the entity, and it builds a sight shape from range and angle.
 */
using game.ai.entity;
using game.mono.data;
using pure.stateMachine;
using game.mono.range;
namespace game.ai.auxliliary
{
    public class Aux_Sense : IAuxiliary
    {
        public float range = 5;
        public float angle = 45;
        public float circle = 0.1f;

        public HostSenseData_Dll source;
        IModelEntity _entity;

        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = (IModelEntity)entity;
        }
        void IAuxiliary.Enter()
        {
            // source must be assigned before Enter, since its actions are read here.
            _entity.actionCollection.Set(source.actions);
        }
        void IAuxiliary.Exit()
        {

        }

        public SightData sight
        {
            get 
            {
                // Angles above 350 are treated as a full circle and build a Round shape, with 60
                // passed as the third argument instead of the angle.
                if(angle > 350)
                {
                    return new SightData(SightShape.Round, range, 60);
                }
                return new SightData(SightShape.Sector, range, angle);
            }
        }
    }
}
