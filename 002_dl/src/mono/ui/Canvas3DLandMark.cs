/*
 * Declares sealed Canvas3DLandMark, adding no members to its base Canvas3DLandMark_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class Canvas3DLandMark : Canvas3DLandMark_Dll
    {
    }
}
