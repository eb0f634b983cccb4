/*
 * Four mediator states valued 0 to 3, with UnActive as the default.
 */
namespace game.mediator.enums
{
    public enum MediatorStatus
    {
        UnActive,
        Loading,
        Active,
        Paused
    }
}
