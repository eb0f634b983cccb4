/*
 * Declares sealed TerrainPrefabOnePiece, adding no members to its base TerrainPrefabOnePiece_Dll.
 */
using game.mono.terrain;

namespace mono.terrain
{
    public sealed class TerrainPrefabOnePiece : TerrainPrefabOnePiece_Dll
    {
    }
}
