/*
 * Three sight shapes: round, sector or line.
 */
namespace game.mono.range
{
    public enum SightShape
    {
        Round,
        Sector,
        Line,
    }
}
