/*
 * Declares sealed CellFade, adding no members to its base CellFade_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class CellFade : CellFade_Dll
    {
    }
}
