/*
 * Declares sealed PrefabShadow, adding no members to its base PrefabShadow_Dll.
 */
using game.mono.shadow;

namespace mono.shadow
{
    public sealed class PrefabShadow : PrefabShadow_Dll
    {
    }
}
