/*
 * Declares sealed FowEffect, adding no members to its base FowEffect_Dll.
 */
using game.mono.fow;

namespace mono.fow
{
    public sealed class FowEffect : FowEffect_Dll
    {
    }
}
