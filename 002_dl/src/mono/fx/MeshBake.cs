/*
 * Declares sealed MeshBake, adding no members to its base MeshBake_Dll.
 */
using game.mono.fx;

namespace mono.fx
{
    public sealed class MeshBake : MeshBake_Dll
    {
    }
}
