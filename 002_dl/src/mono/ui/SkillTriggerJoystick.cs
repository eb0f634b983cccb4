/*
 * Sealed subclass of SkillTriggerJoystick_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class SkillTriggerJoystick : SkillTriggerJoystick_Dll
    {
    }
}
