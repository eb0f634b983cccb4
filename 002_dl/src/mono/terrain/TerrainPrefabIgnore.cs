/*
 * Declares sealed TerrainPrefabIgnore, adding no members to its base TerrainPrefabIgnore_Dll.
 */
using game.mono.terrain;

namespace mono.terrain
{
    public sealed class TerrainPrefabIgnore : TerrainPrefabIgnore_Dll
    {
    }
}
