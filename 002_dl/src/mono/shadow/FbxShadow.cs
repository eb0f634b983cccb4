/*
 * Declares sealed FbxShadow, adding no members to its base FbxShadow_Dll.
 */
using game.mono.shadow;

namespace mono.shadow
{
    public sealed class FbxShadow : FbxShadow_Dll
    {
    }
}
