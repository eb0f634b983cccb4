/*
 * Sealed subclass of WorldMapClicker_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class WorldMapClicker : WorldMapClicker_Dll
    {
    }
}
