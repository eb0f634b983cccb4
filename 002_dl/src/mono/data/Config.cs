/*
 * Declares eight sealed classes, NpcData through RandomEventGroup, each adding no members to the
 * base of the same name ending in _Dll, so all their behaviour comes from those bases.
 */
using game.mono.data;
using game.mono.data.npc;

namespace mono.data
{
    public sealed class NpcData : NpcData_Dll
    {
    }

    public sealed class NpcAwaker : NpcAwaker_Dll
    {
    }

    public sealed class NpcRegion : NpcRegion_Dll
    {
    }

    public sealed class AirCylinder : AirCylinder_Dll
    {
    }

    public sealed class CurveData : CurveData_Dll
    {
    }

    public sealed class DropData : DropData_Dll
    {
    }

    public sealed class MountData : MountData_Dll
    {
    }

    public sealed class RandomEventGroup : RandomEventGroup_Dll
    {
    }
}
