/*
 * Two range modes: round or area.
 */
namespace game.mono.range
{
    public enum RangeMode
    {
        Round,
        Area,
    }
}
