/*
 * Sealed subclass of MapContainer_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapContainer : MapContainer_Dll
    {
    }
}
