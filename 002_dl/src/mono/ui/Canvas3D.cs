/*
 * Declares sealed Canvas3D, adding no members to its base Canvas3D_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class Canvas3D : Canvas3D_Dll
    {
    }
}
