/*
 * An enum with one member, Android, valued 0.
 */
namespace game.central
{
    public enum AppAbi
    {
        Android,
    }
}
