/*
 * Declares sealed BoneSyncer, adding no members to its base BoneSyncer_Dll.
 */
using game.mono.avatar;

namespace mono.avatar
{
    public sealed class BoneSyncer : BoneSyncer_Dll
    {
    }
}
