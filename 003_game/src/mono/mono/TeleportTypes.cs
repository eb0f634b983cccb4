/*
 * Teleport kind, activation mode and machine config enums; MachineConfigType declares no members.
 */
namespace game.mono.mono
{
    public enum TeleportType
    {
        Teleport,
        Entrance,
    }

    public enum TeleportActiveMode
    {
        ByValue,
    }

    public enum MachineConfigType
    {
    }
}
