/*
 * Declares sealed PostFx_DistortCollect, adding no members to its base PostFx_DistortCollect_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PostFx_DistortCollect : PostFx_DistortCollect_Dll
    {
    }
}
