/*
 * Declares sealed PostFx_CatoonOutline, adding no members to its base PostFx_CatoonOutline_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PostFx_CatoonOutline : PostFx_CatoonOutline_Dll
    {
    }
}
