using game.mono.avatar;

namespace mono.avatar
{
    public sealed class AvatarInfo : AvatarInfo_Dll
    {
    }

    public sealed class AvatarVariant : AvatarVariant_Dll
    {
    }

    public sealed class BoneSyncer : BoneSyncer_Dll
    {
    }
}
