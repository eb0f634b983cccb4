/*
 * Declares sealed PostFx_Distortion, adding no members to its base PostFx_Distortion_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PostFx_Distortion : PostFx_Distortion_Dll
    {
    }
}
