/*
 * Sealed subclass of MapIconGen_Dll_Simple; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MapIconGen_Simple : MapIconGen_Dll_Simple
    {
    }
}
