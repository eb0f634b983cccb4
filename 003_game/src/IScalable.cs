/*
 * Contract for entities that expose one settable float scale.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public interface IScalable
            {
                float scale { get; set; }
            }
        }
    }
}
