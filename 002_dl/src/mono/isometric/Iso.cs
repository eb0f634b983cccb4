/*
 * Declares sealed IsoDisper, adding no members to its base IsoDisper_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class IsoDisper : IsoDisper_Dll
    {
    }
}
