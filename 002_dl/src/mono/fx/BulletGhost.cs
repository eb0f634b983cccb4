/*
 * Declares sealed BulletGhost, adding no members to its base BulletGhost_Dll.
 */
using game.mono.fx;

namespace mono.fx
{
    public sealed class BulletGhost : BulletGhost_Dll
    {
    }
}
