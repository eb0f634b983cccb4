/*
 * Declares sealed AreaSkill, adding no members to its base AreaSkill_Dll.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class AreaSkill : AreaSkill_Dll
    {
    }
}
