/*
 * Sealed subclass of MapIconGen_Dll_Movie; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapIconGen_Movie : MapIconGen_Dll_Movie
    {
    }
}
