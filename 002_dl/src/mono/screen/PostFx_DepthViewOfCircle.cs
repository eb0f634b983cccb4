/*
 * Declares sealed PostFx_DepthViewOfCircle, adding no members to its base
 * PostFx_DepthViewOfCircle_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PostFx_DepthViewOfCircle : PostFx_DepthViewOfCircle_Dll
    {
    }
}
