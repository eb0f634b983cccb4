/*
 * Declares sealed HostDebug, adding no members to its base HostDebug_Dll.
 */
using game.debug;

namespace mono.debug
{
    public sealed class HostDebug : HostDebug_Dll
    {
    }
}
