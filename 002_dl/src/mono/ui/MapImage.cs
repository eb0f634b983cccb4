/*
 * Sealed subclass of MapImage_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapImage : MapImage_Dll
    {
    }
}
