/*
 * State contract: bound to an entity, then entered, executed with a timestamp, and exited.
 */
using pure.stateMachine.machine;

namespace pure.stateMachine
{
    public interface IState
    {
        void SetEntity(IEntity value);
        IEntity GetEntity();

        void Enter();
        void Execute(double now);
        void Exit();
    }
}
