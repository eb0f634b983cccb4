/*
 * Declares sealed FireFxAsset, adding no members to its base FireFxAsset_Dll.
 */
using game.mono.ai;

namespace mono.ai
{
    public sealed class FireFxAsset : FireFxAsset_Dll
    {
    }
}
