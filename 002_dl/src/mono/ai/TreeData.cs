using game.mono.ai;

namespace mono.ai
{
    public sealed class SceneActData : SceneActData_Dll
    {
    }

    public sealed class NpcDialogData : NpcDialogData_Dll
    {
    }
}
