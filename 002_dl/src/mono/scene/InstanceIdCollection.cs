/*
 * Declares sealed InstanceIdCollection, adding no members to its base InstanceIdCollection_Dll.
 */
using pure.scene;

namespace mono.scene
{
    public sealed class InstanceIdCollection : InstanceIdCollection_Dll
    {
    }
}
