/*
 * Declares sealed FogProbe, adding no members to its base FogProbe_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class FogProbe : FogProbe_Dll
    {
    }
}
