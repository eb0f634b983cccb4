/*
 * Sealed subclass of MapIconGen_Dll_Lua; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui.map
{
    public sealed class MapIconGen_Lua : MapIconGen_Dll_Lua
    {
    }
}
