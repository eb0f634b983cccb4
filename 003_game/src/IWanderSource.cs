/*
 * Supplies wander settings: a radius, and a speed of movement around the circle.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public interface IWanderSource
            {
                float GetRadius();

                float GetCircleSpeed();
            }
        }
    }
}
