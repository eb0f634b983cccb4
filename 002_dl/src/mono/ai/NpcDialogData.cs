/*
 * Declares sealed NpcDialogData, adding no members to its base NpcDialogData_Dll.
 */
using game.mono.ai;

namespace mono.ai
{
    public sealed class NpcDialogData : NpcDialogData_Dll
    {
    }
}
