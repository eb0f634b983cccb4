/*
 * Chooses whether a bullet chain effect is laid out by tiling or by scaling.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum BulletChainMode
            {
                Tile = 0,
                Scale,
            }
        }
    }
}
