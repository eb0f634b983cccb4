/*
 * Enum naming the three coordinate axes, X, Y and Z.
 */
namespace pure.scene.enumerators
{
    public enum Axis
    {
        X,
        Y,
        Z
    }
}
