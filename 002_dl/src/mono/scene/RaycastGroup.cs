/*
 * Declares sealed RaycastGroup, adding no members to its base RaycastGroup_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class RaycastGroup : RaycastGroup_Dll
    {
    }
}
