/*
 * Sealed subclass of UICheckBox_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UICheckBox : UICheckBox_Dll
    {
    }
}
