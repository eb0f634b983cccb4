/*
 * A do-nothing state shared through the single Instance: every lifecycle call is empty and
 * GetEntity returns null.
 */
namespace pure.stateMachine.core
{
    //idle
    public sealed class NothingState : IState
    {
        public readonly static NothingState Instance = new NothingState();

        public void SetEntity(IEntity value)
        { }

        public IEntity GetEntity()
        {
            return null;
        }

        public void Enter()
        { }

        public void Execute(double now)
        { }

        public void Exit()
        { }
    }
}
