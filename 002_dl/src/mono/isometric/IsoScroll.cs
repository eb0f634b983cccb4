/*
 * Declares sealed IsoScroll, adding no members to its base IsoScroll_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class IsoScroll : IsoScroll_Dll
    {
    }
}
