/*
 * Declares sealed GridLayoutFixRenderer, adding no members to its base GridLayoutFixRenderer_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GridLayoutFixRenderer : GridLayoutFixRenderer_Dll
    {
    }
}
