/*
 * Enum of two lifetimes, LongLife and SceneLife.
 */
namespace pure.utils.memory {
    public enum LifeMode {
        LongLife,
        SceneLife
    }
}
