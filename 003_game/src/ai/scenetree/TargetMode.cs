/*
 * Six target choices, valued 0 to 5 in the order declared, with Host first.
 */
namespace game.ai.scenetree
{
    public enum TargetMode
    {
        Host,
        AsignObject,
        CurrentTarget,
        MyFollowTarget,
        AsignNpc,
        Self,
    }
}
