/*
 * Declares sealed MachineAsset and MachineData, each adding nothing to its _Dll base.
 */
using game.mono.ai;

namespace mono.ai
{
    public sealed class MachineAsset : MachineAsset_Dll
    {
    }

    public sealed class MachineData : MachineData_Dll
    {
    }
}
