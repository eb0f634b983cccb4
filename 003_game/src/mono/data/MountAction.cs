/*
 * Three mount actions, OnMount, OffMount and ByPass, valued 0 to 2.
 */
namespace game.mono.data
{
    public enum MountAction
    {
        OnMount,
        OffMount,
        ByPass,
    }
}
