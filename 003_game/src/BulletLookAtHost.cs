/*
 * Chooses what a bullet tracks: the character, which is the default, or the bullet itself.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum BulletLookAtHost
            {
                Host = 0, //跟踪角色
                Bullet //跟踪子弹
            }
        }
    }
}
