/*
 * Declares sealed PreRenderAction, adding no members to its base PreRenderAction_Dll.
 */
using game.mono.screen;

namespace mono.screen
{
    public sealed class PreRenderAction : PreRenderAction_Dll
    {
    }
}
