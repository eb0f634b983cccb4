/*
 * Declares sealed Navigator, adding no members to its base Navigator_Dll.
 */
using game.physic;

namespace mono.physic
{
    public sealed class Navigator : Navigator_Dll
    {
    }
}
