/*
 * Sealed subclass of UICombobox_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UICombobox : UICombobox_Dll
    {
    }
}
