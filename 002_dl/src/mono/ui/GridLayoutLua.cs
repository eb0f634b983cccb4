/*
 * Declares sealed GridLayoutLua, adding no members to its base GridLayoutLua_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GridLayoutLua : GridLayoutLua_Dll
    {
    }
}
