/*
 * Declares sealed GridLayoutHandMark, adding no members to its base GridLayoutHandMark_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GridLayoutHandMark : GridLayoutHandMark_Dll
    {
    }
}
