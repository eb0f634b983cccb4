/*
 * Declares sealed AvatarImageRotater, adding no members to its base AvatarImageRotater_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class AvatarImageRotater : AvatarImageRotater_Dll
    {
    }
}
