/*
 * Declares sealed PostFx_RadiaBlur, adding no members to its base PostFx_RadiaBlur_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PostFx_RadiaBlur : PostFx_RadiaBlur_Dll
    {
    }
}
