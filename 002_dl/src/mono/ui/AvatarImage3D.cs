/*
 * Declares sealed AvatarImage3D, adding no members to its base AvatarImage3D_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class AvatarImage3D : AvatarImage3D_Dll
    {
    }
}
