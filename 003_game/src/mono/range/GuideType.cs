/*
 * Two guide kinds: by direction or on the map.
 */
namespace game.mono.range
{
    public enum GuideType
    {
        Direction,
        Map,
    }
}
