/*
 * How a bullet destination is reset: to the target position, the current spot, or the bullet's
 * facing.
 */
namespace game.ai.firefx
{
    public enum BulletDestinyResetMethod
    {
        TargetPos = 0,
        Current,
        BulletOrient,
    }
}
