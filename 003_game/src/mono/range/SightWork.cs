/*
 * Whether a sight check tests seeing or hitting.
 */
namespace game.mono.range
{
    public enum SightWork
    {
        CanSee,
        Hit,
    }
}
