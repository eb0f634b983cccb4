/*
 * Sealed subclass of MapUnitDll_World; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapUnit_World : MapUnitDll_World
    {
    }
}
