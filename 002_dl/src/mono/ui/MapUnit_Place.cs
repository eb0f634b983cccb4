/*
 * Sealed subclass of MapUnitDll_Place; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapUnit_Place : MapUnitDll_Place
    {
    }
}
