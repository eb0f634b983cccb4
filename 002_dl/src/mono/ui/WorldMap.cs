/*
 * Sealed subclass of WorldMap_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class WorldMap : WorldMap_Dll
    {
    }
}
