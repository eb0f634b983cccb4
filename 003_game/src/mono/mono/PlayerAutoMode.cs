/*
 * Two player control modes: manual or automatic.
 */
namespace game.mono.mono
{
    public enum PlayerAutoMode
    {
        Manual,
        Automatic,
    }
}
