/*
 * Reason a chase destination is recomputed, passed to IDestinyCaculator.Caculate, with None at
 * zero.
 */
namespace game.ai.runner
{
    public enum ChaseRetry
    {
        None = 0,
        Start,
        TargetMove,
        BlockOut
    }
}
