/*
 * Sealed subclass of PImageBlendMode_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PImageBlendMode : PImageBlendMode_Dll
    {
    }
}
