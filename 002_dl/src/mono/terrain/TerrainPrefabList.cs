/*
 * Declares sealed TerrainPrefabList, adding no members to its base TerrainPrefabList_Dll.
 */
using game.mono.terrain;

namespace mono.terrain
{
    public sealed class TerrainPrefabList : TerrainPrefabList_Dll
    {
    }
}
