/*
 * Sealed subclass of ItemFocusSwitcher_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class ItemFocusSwitcher : ItemFocusSwitcher_Dll
    {
    }
}
