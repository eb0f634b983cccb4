/*
 * Declares sealed SceneRoot, adding no members to its base SceneRoot_Dll.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class SceneRoot : SceneRoot_Dll
    {
    }
}
