/*
 * Declares sealed RainDropHit, adding no members to its base RainDropHit_Dll.
 */
using game.mono.fx;

namespace mono.fx
{
    public sealed class RainDropHit : RainDropHit_Dll
    {
    }
}
