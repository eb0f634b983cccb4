/*
 * Sealed subclass of SceneSnap_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class SceneSnap : SceneSnap_Dll
    {
    }
}
