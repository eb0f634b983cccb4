/*
 * Declares sealed FireFxData, adding no members to its base FireFxData_Dll.
 */
using game.mono.ai;

namespace mono.ai
{
    public sealed class FireFxData : FireFxData_Dll
    {
    }
}
