/*
 * Declares sealed FootPrint, adding no members to its base FootPrint_Dll.
 */
using game.mono.fx;

namespace mono.fx
{
    public sealed class FootPrint : FootPrint_Dll
    {
    }
}
