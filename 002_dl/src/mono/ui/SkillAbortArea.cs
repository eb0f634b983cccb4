/*
 * Sealed subclass of SkillAbortArea_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class SkillAbortArea : SkillAbortArea_Dll
    {
    }
}
