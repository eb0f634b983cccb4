/*
 * Entity contract around a StateMachine: a current state, a global state, and a state list. States
 * can be appended to the list, optionally ahead, and the list can be cleared or stepped with
 * ProcessNext.
 */
using pure.stateMachine.core;


namespace pure.stateMachine
{
    public interface ISimpleEntity : IEntity
    {
        StateMachine machine { get; }

        IState currentState { get; }

        void ChangeState(IState state = null);

        void ChangeGloableState(IState state);

        void AppendState(IState state, bool ahead = false);

        void ClearStateList();

        void ProcessNext();
        
        bool finished { get; }
    }
}
