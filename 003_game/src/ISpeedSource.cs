/*
 * Supplies a speed value, computed on demand by Calculate.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public interface ISpeedSource
            {
                float Calculate();
            }
        }
    }
}
