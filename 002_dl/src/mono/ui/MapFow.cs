/*
 * Sealed subclass of MapFow_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapFow : MapFow_Dll
    {
    }
}
