/*
 * Declares sealed NativeBridge, adding no members to its base NativeBridge_Dll.
 */
using pure.native;

namespace mono.native
{
    public sealed class NativeBridge : NativeBridge_Dll
    {
    }
}
