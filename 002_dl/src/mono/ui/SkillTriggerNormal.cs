/*
 * Sealed subclass of SkillTriggerNormal_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class SkillTriggerNormal : SkillTriggerNormal_Dll
    {
    }
}
