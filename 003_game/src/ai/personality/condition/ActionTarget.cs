/*
 * Two action targets: Self is 0 and ActivePart is 1.
 */
namespace game.ai.personality.condition
{
    public enum ActionTarget
    {
        Self,
        ActivePart,
    }
}
