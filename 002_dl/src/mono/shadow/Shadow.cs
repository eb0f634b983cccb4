using game.mono.shadow;

namespace mono.shadow
{
    public sealed class FakeShadowLight : FakeShadowLight_Dll
    {
    }

    public sealed class Occlusion : Occlusion_Dll
    {
    }

    public sealed class PrefabShadow : PrefabShadow_Dll
    {
    }

    public sealed class ShadowProjector : ShadowProjector_Dll
    {
    }
}
