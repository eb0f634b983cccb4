/*
 * Declares sealed TerrainNormalFitter, adding no members to its base TerrainNormalFitter_Dll.
 */
using pure.scene.asset;

namespace mono.scene
{
    public sealed class TerrainNormalFitter : TerrainNormalFitter_Dll
    {
    }
}
