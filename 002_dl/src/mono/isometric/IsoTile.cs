/*
 * Declares sealed IsoTile, adding no members to its base IsoTile_Dll.
 */
using game.mono.isometric;

namespace mono.isometric
{
    public sealed class IsoTile : IsoTile_Dll
    {
    }
}
