/*
 * No-op base for auxiliaries; subclasses override only the hooks they need.
 */
using pure.stateMachine;
namespace game.ai.entity
{
    public class DataAuxilary : IAuxiliary
    {
        public virtual void SetEntity(IEntity en)
        {
        }

        public virtual void Enter()
        {
        }

        public virtual void Exit()
        {
        }
    }
}
