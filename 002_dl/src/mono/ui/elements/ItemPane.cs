/*
 * Sealed subclass of ItemPane_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui.elements
{
    public sealed class ItemPane : ItemPane_Dll
    {
    }
}
