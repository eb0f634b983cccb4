using game.mono.screen;

namespace mono.screen
{
    public sealed class DistortPlane : DistortPlane_Dll
    {
    }

    public sealed class PostFx_CatoonOutline : PostFx_CatoonOutline_Dll
    {
    }

    public sealed class PostFx_Color : PostFx_Color_Dll
    {
    }

    public sealed class PostFx_DepthViewOfCircle : PostFx_DepthViewOfCircle_Dll
    {
    }

    public sealed class PostFx_DistortCollect : PostFx_DistortCollect_Dll
    {
    }

    public sealed class PostFx_Distortion : PostFx_Distortion_Dll
    {
    }

    public sealed class PostFx_OcclusionOutlineCamera : PostFx_OcclusionOutlineCamera_Dll
    {
    }

    public sealed class PostFx_Oil : PostFx_Oil_Dll
    {
    }

    public sealed class PostFx_Pixel : PostFx_Pixel_Dll
    {
    }

    public sealed class PostFx_RadiaBlur : PostFx_RadiaBlur_Dll
    {
    }

    public sealed class PreRenderAction : PreRenderAction_Dll
    {
    }
}
