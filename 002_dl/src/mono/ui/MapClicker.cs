/*
 * Sealed subclass of MapClicker_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapClicker : MapClicker_Dll
    {
    }
}
