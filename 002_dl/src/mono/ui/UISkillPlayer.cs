/*
 * Sealed subclass of UISkillPlayer_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UISkillPlayer : UISkillPlayer_Dll
    {
    }
}
