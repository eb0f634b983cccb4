/*
 * Declares sealed HostSenseData, adding no members to its base HostSenseData_Dll.
 */
using game.mono.data;

namespace mono.data
{
    public sealed class HostSenseData : HostSenseData_Dll
    {
    }
}
