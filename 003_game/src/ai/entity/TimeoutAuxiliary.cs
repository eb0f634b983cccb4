/*
 * Auxiliary that detaches itself from its entity once the tick time reaches a deadline, and calls
 * OnUpdate on earlier ticks; OnEnter and OnExit are forwarded to subclasses.
 */
using pure.stateMachine;
using pure.ticker;
namespace game.ai.entity
{
    public abstract class TimeoutAuxiliary : IAuxInternalTick, IAuxiliary, ITicker{
        /// <summary>
        /// Absolute deadline in the ticker's time, compared against now in Tick.
        /// </summary>
        private double _timeout;

        protected IModelEntity entity { get; private set; }

        protected TimeoutAuxiliary(double due)
        {
            _timeout = due;
        }

        void IAuxiliary.SetEntity(IEntity value)
        {
            entity = value as IModelEntity;
            if (entity == null)
            {
                // Only model entities are accepted, because subclasses use entity as IModelEntity.
                throw new System.Exception($"{value} is not IModelEntity");
            }
        }

        void IAuxiliary.Enter()
        {
            OnEnter();
        }

        protected virtual void OnEnter()
        {
            
        }
        
        /// <summary>
        /// Replaces the deadline rather than adding to it; pass an absolute time.
        /// </summary>
        public void ExpendTime(double due)
        {
            _timeout = due;
        }

        void ITicker.Tick(double now)
        {
            if (now >= _timeout)
            {
                entity.Detach(this);
            }
            else
            {
                OnUpdate(now);
            }
        }

        protected virtual void OnUpdate(double now)
        {
        }

        protected virtual void OnExit()
        {
            
        }

        void IAuxiliary.Exit()
        {
            OnExit();
        }
    }
}
