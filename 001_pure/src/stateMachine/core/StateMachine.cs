/*
 * A sealed class with no members, state or behavior.
 */
namespace pure.stateMachine.core
{
    public sealed class StateMachine
    {
    }
}
