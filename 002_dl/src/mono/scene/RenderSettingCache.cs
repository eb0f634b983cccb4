/*
 * Declares sealed RenderSettingCache, adding no members to its base RenderSettingCache_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class RenderSettingCache : RenderSettingCache_Dll
    {
    }
}
