/*
 * Declares sealed CanvasLimit, adding no members to its base CanvasLimit_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class CanvasLimit : CanvasLimit_Dll
    {
    }
}
