/*
 * Three patrol modes, EventArea, Round and PathOneWay, valued 0 to 2.
 */
namespace game.ai.runner
{
    public enum PatrolMode
    {
        EventArea,
        Round,
        PathOneWay,
    }
}
