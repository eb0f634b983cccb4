/*
 * Declares sealed IsoModelScalar, adding no members to its base IsoModelScalar_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class IsoModelScalar : IsoModelScalar_Dll
    {
    }
}
