/*
 * Sealed subclass of UIBar_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIBar : UIBar_Dll
    {
    }
}
