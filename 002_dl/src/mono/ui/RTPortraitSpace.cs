/*
 * Sealed subclass of RTPortraitSpace_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class RTPortraitSpace : RTPortraitSpace_Dll
    {
    }
}
