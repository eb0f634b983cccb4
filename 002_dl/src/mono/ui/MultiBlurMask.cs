/*
 * Sealed subclass of MultiBlurMask_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MultiBlurMask : MultiBlurMask_Dll
    {
    }
}
