/*
 * Declares sealed GridLayoutCard, adding no members to its base GridLayoutCard_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GridLayoutCard : GridLayoutCard_Dll
    {
    }
}
