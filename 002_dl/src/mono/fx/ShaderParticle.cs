/*
 * Declares sealed ShaderParticle, adding no members to its base ShaderParticle_Dll.
 */
using game.mono.fx;

namespace mono.fx
{
    public sealed class ShaderParticle : ShaderParticle_Dll
    {
    }
}
