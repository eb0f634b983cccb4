/*
 * Sealed subclass of SkillControl_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class SkillControl : SkillControl_Dll
    {
    }
}
