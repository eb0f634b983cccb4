/*
 * Declares sealed LocationData, adding no members to its base LocationData_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class LocationData : LocationData_Dll
    {
    }
}
