using game.mono.isometric;
using game.mono.isomono;

namespace mono.isometric
{
    public sealed class IsoBoundary : IsoBoundary_Dll
    {
    }

    public sealed class IsoCanvas : IsoCanvas_Dll
    {
    }

    public sealed class IsoDisper : IsoDisper_Dll
    {
    }

    public sealed class IsoRenderQueue : IsoRenderQueue_Dll
    {
    }

    public sealed class IsoScroll : IsoScroll_Dll
    {
    }

    public sealed class IsoShadow : IsoShadow_Dll
    {
    }

    public sealed class IsoTile : IsoTile_Dll
    {
    }

    public sealed class IsonContentScalar : IsonContentScalar_Dll
    {
    }

    public sealed class SegmentSprite : SegmentSprite_Dll
    {
    }

    public sealed class AreaPlaneRenderer : AreaPlaneRenderer_Dll
    {
    }

    public sealed class Culling25D : Culling25D_Dll
    {
    }
}
