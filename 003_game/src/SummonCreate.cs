/*
 * Whether a summon comes from creation, the default, or from entering the scene.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
        public enum SummonCreate
        {
            Create = 0,
            EnterScene,
        }
        }
    }
}
