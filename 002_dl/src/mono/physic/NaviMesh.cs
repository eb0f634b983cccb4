/*
 * Declares sealed NaviMesh, adding no members to its base NaviMesh_Dll.
 */
using game.physic;

namespace mono.physic
{
    public sealed class NaviMesh : NaviMesh_Dll
    {
    }
}
