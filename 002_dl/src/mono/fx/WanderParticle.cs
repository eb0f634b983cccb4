/*
 * Declares sealed WanderParticle, adding no members to its base WanderParticle_Dll.
 */
using game.mono.fx;

namespace mono.fx
{
    public sealed class WanderParticle : WanderParticle_Dll
    {
    }
}
