/*
 * A flag enum with combined names: NoDamage is 3, Normal is 7, Dead is 15 because it adds bit 8,
 * and Invalid is 16.
 */
using System;

namespace game.mono.data
{
    [Flags]
    public enum HitMode
    {
        None = 0,
        Hit = 1,
        Fly = 2,
        Damage = 4,
        NoDamage = Hit | Fly,
        Normal = Hit | Fly | Damage,
        Dead = Normal | 8,
        Invalid = 16,
    }
}
