/*
 * Ring angle stepping for bullets: random, clockwise or counter-clockwise.
 */
namespace game.ai.firefx
{
    public enum BulletRingAngleMode
    {
        Random = 0,
        ClockWise,
        CountClockWise
    }
}
