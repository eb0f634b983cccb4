/*
 * Sealed subclass of MapUnitDll_Territory; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapUnit_Territory : MapUnitDll_Territory
    {
    }
}
