/*
 * Declares sealed IsoCanvas, adding no members to its base IsoCanvas_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class IsoCanvas : IsoCanvas_Dll
    {
    }
}
