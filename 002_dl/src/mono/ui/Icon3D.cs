/*
 * Declares sealed Icon3D, adding no members to its base Icon3D_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class Icon3D : Icon3D_Dll
    {
    }
}
