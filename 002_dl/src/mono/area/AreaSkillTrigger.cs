/*
 * Declares sealed AreaSkillTrigger, adding no members to its base AreaSkillTrigger_Dll.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class AreaSkillTrigger : AreaSkillTrigger_Dll
    {
    }
}
