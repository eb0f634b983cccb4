/*
 * Declares sealed LightmapBake, adding no members to its base LightmapBake_Dll.
 */
using pure.scene;

namespace mono.scene
{
    public sealed class LightmapBake : LightmapBake_Dll
    {
    }
}
