/*
 * Declares sealed IsonContentScalar, adding no members to its base IsonContentScalar_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class IsonContentScalar : IsonContentScalar_Dll
    {
    }
}
