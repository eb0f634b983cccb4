/*
 * Declares sealed FlexJoystick, adding no members to its base FlexJoystick_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class FlexJoystick : FlexJoystick_Dll
    {
    }
}
