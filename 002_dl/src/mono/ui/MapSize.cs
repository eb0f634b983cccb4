/*
 * Sealed subclass of MapSize_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapSize : MapSize_Dll
    {
    }
}
