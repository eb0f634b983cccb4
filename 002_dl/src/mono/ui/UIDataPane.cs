/*
 * Sealed subclass of UIDataPane_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIDataPane : UIDataPane_Dll
    {
    }
}
