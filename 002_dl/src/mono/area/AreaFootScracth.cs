/*
 * Declares sealed AreaFootScracth, adding no members to its base AreaFootScracth_Dll.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class AreaFootScracth : AreaFootScracth_Dll
    {
    }
}
