/*
 * Declares sealed AreaFootPrint, adding no members to its base AreaFootPrint_Dll.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class AreaFootPrint : AreaFootPrint_Dll
    {
    }
}
