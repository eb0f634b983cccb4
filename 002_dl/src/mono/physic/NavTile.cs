/*
 * Declares sealed NavTile, adding no members to its base NavTile_Dll.
 */
using game.physic;

namespace mono.physic
{
    public sealed class NavTile : NavTile_Dll
    {
    }
}
