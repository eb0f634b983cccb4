/*
 * Declares sealed LookAt, adding no members to its base LookAt_Dll.
 */
using game.mono.misc;

namespace mono.misc
{
    public sealed class LookAt : LookAt_Dll
    {
    }
}
