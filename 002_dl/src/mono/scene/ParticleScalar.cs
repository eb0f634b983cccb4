/*
 * Declares sealed ParticleScalar, adding no members to its base ParticleScalar_Dll.
 */
using pure.scene.asset;

namespace mono.scene
{
    public sealed class ParticleScalar : ParticleScalar_Dll
    {
    }
}
