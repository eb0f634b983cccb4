/*
 * Declares sealed AvatarInfo, adding no members to its base AvatarInfo_Dll.
 */
using game.mono.avatar;

namespace mono.avatar
{
    public sealed class AvatarInfo : AvatarInfo_Dll
    {
    }
}
