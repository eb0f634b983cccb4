/*
 * Declares sealed AreaTweenColor, adding no members to its base AreaTweenColor_Dll.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class AreaTweenColor : AreaTweenColor_Dll
    {
    }
}
