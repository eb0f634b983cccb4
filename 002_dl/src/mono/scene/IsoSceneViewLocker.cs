/*
 * Declares sealed IsoSceneViewLocker, adding no members to its base IsoSceneViewLocker_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class IsoSceneViewLocker : IsoSceneViewLocker_Dll
    {
    }
}
