/*
 * Declares sealed CameraRotateJoystick, adding no members to its base CameraRotateJoystick_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class CameraRotateJoystick : CameraRotateJoystick_Dll
    {
    }
}
