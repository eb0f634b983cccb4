/*
 * Contract for an auxiliary bound to an entity via SetEntity, with Enter and Exit hooks.
 */
namespace pure.stateMachine
{
    public interface IAuxiliary
    {
        void SetEntity(IEntity entity);

        void Enter();

        void Exit();
    }
}
