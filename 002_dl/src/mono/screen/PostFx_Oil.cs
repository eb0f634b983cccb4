/*
 * Declares sealed PostFx_Oil, adding no members to its base PostFx_Oil_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PostFx_Oil : PostFx_Oil_Dll
    {
    }
}
