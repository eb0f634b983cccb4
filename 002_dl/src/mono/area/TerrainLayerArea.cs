/*
 * Declares sealed TerrainLayerArea, adding no members to its base TerrainLayerArea_Dll.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class TerrainLayerArea : TerrainLayerArea_Dll
    {
    }
}
