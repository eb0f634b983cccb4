/*
 * Declares sealed CameraViewportOffset, adding no members to its base CameraViewportOffset_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class CameraViewportOffset : CameraViewportOffset_Dll
    {
    }
}
