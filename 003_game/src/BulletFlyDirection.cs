/*
 * Chooses whether a bullet heads toward its target or away from it. Forward is the zero default.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum BulletFlyDirection
            {
                Forward = 0, //飞向目标
                Backward, //飞离目标
            }
        }
    }
}
