/*
 * Sealed subclass of MapFollow_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapFollow : MapFollow_Dll
    {
    }
}
