using game.mono.fx;

namespace mono.fx
{
    public sealed class BulletGhost : BulletGhost_Dll
    {
    }

    public sealed class FootPrint : FootPrint_Dll
    {
    }

    public sealed class Scratch : Scratch_Dll
    {
    }

    public sealed class Lighten : Lighten_Dll
    {
    }

    public sealed class WeatherManager : WeatherManager_Dll
    {
    }

    public sealed class RainDropHit : RainDropHit_Dll
    {
    }

    public sealed class WanderParticle : WanderParticle_Dll
    {
    }

    public sealed class ShaderParticle : ShaderParticle_Dll
    {
    }

    public sealed class MeshBake : MeshBake_Dll
    {
    }

    public sealed class MovieMaterial : MovieMaterial_Dll
    {
    }
}
