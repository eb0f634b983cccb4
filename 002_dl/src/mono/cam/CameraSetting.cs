/*
 * Declares sealed CameraSetting, adding no members to its base CameraSetting_Dll.
 */
using game.cam;

namespace mono.cam
{
    public sealed class CameraSetting : CameraSetting_Dll
    {
    }
}
