/*
 * Declares sealed PostFx_Pixel, adding no members to its base PostFx_Pixel_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PostFx_Pixel : PostFx_Pixel_Dll
    {
    }
}
