/*
 * Enums for an animator action's kind (Play or Set) and its target (Self, Target or
 * CurrentTarget).
 */
namespace pure.utils.animation {
    public enum AnimatorActionType
    {
        Play,
        Set
    }
    public enum AnimatorTarget
    {
        Self,
        Target,
        CurrentTarget
    }
}
