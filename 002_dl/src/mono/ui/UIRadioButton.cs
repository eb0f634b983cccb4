/*
 * Sealed subclass of UIRadioButton_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIRadioButton : UIRadioButton_Dll
    {
    }
}
