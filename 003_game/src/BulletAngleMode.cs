/*
 * Chooses how bullet angles are assigned: one after another in order, or at random.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum BulletAngleMode
            {
                OneByOne = 0,
                Random
            }
        }
    }
}
