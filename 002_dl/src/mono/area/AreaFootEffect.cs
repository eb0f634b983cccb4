/*
 * Declares sealed AreaFootEffect, adding no members to its base AreaFootEffect_Dll.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class AreaFootEffect : AreaFootEffect_Dll
    {
    }
}
