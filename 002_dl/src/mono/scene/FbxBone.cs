/*
 * Declares sealed FbxBone, adding no members to its base FbxBone_Dll.
 */
using pure.scene.asset;

namespace mono.scene
{
    public sealed class FbxBone : FbxBone_Dll
    {
    }
}
