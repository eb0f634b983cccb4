/*
 * Sealed subclass of MeshMaskModifier_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class MeshMaskModifier : MeshMaskModifier_Dll
    {
    }
}
