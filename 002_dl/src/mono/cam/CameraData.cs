/*
 * Declares sealed CameraData, adding no members to its base CameraData_Dll.
 */
using game.cam;

namespace mono.cam
{
    public sealed class CameraData : CameraData_Dll
    {
    }
}
