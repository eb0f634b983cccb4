/*
 * Sealed subclass of MapControl_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapControl : MapControl_Dll
    {
    }
}
