/*
 * Declares sealed AvatarVariant, adding no members to its base AvatarVariant_Dll.
 */
using game.mono.avatar;

namespace mono.avatar
{
    public sealed class AvatarVariant : AvatarVariant_Dll
    {
    }
}
