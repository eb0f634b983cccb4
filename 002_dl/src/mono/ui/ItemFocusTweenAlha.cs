/*
 * Sealed subclass of ItemFocusTweenAlha_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class ItemFocusTweenAlha : ItemFocusTweenAlha_Dll
    {
    }
}
