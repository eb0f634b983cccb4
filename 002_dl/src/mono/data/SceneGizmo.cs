/*
 * Declares sealed SceneGizmo, adding no members to its base SceneGizmo_Dll.
 */
using game.mono.data;

namespace mono.data
{
    public sealed class SceneGizmo : SceneGizmo_Dll
    {
    }
}
