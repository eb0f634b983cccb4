/*
 * Sealed subclass of UIButton_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIButton : UIButton_Dll
    {
    }
}
