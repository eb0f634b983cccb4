/*
 * Declares sealed GridLayoutCentral, adding no members to its base GridLayoutCentral_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GridLayoutCentral : GridLayoutCentral_Dll
    {
    }
}
