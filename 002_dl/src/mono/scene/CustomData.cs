/*
 * Declares sealed CustomData, adding no members to its base CustomData_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class CustomData : CustomData_Dll
    {
    }
}
