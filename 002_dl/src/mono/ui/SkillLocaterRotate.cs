/*
 * Sealed subclass of SkillLocaterRotate_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class SkillLocaterRotate : SkillLocaterRotate_Dll
    {
    }
}
