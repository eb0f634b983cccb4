/*
 * Declares sealed TerrainMeshCut, adding no members to its base TerrainMeshCut_Dll.
 */
using game.mono.terrain;

namespace mono.terrain
{
    public sealed class TerrainMeshCut : TerrainMeshCut_Dll
    {
    }
}
