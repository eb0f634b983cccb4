/*
 * Six label bits from 1 to 32, so all six together make 63.
 */
using System;

namespace game.mono.data.npc
{
    [Flags]
    public enum NpcLabelType
    {
        Any = 1,
        AttackFocus = 2,
        EnterAttackSymbol = 4,
        HudBlood = 8,
        Mission = 16,
        MouseOverHud = 32,
    }
}
