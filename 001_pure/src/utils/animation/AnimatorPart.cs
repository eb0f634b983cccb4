/*
 * Enum distinguishing the Body and Bone animator parts.
 */
namespace pure.utils.animation {
    public enum AnimatorPart
    {
        Body,
        Bone
    }
}
