/*
 * Declares sealed IsoShadow, adding no members to its base IsoShadow_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class IsoShadow : IsoShadow_Dll
    {
    }
}
