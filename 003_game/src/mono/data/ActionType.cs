/*
 * Six action types valued 0 to 5 in the order declared, with Idle first.
 */
namespace game.mono.data
{
    public enum ActionType
    {
        Idle,
        AttackIdle,
        BecomeVisible,
        BecomeInVisible,
        CallHelp,
        CallPolice,
    }
}
