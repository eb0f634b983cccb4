/*
 * Declares sealed PostFx_OcclusionOutlineCamera, adding no members to its base
 * PostFx_OcclusionOutlineCamera_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PostFx_OcclusionOutlineCamera : PostFx_OcclusionOutlineCamera_Dll
    {
    }
}
