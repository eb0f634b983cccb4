/*
 * Supplies one steering smoothing value through a single getter.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public interface ISteeringSource
            {
                float GetSmooth();
            }
        }
    }
}
