/*
 * Sealed subclass of UIPortrait_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIPortrait : UIPortrait_Dll
    {
    }
}
