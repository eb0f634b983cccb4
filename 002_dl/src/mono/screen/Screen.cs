/*
 * Declares sealed PostFx_Color, adding no members to its base PostFx_Color_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PostFx_Color : PostFx_Color_Dll
    {
    }
}
