/*
 * Declares sealed GridLayoutAverage, adding no members to its base GridLayoutAverage_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GridLayoutAverage : GridLayoutAverage_Dll
    {
    }
}
