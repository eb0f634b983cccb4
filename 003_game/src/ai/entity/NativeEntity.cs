/*
 * A ModelEntity subclass whose initialization hook is left empty.
 */
namespace game.ai.entity
{
    public class NativeEntity : ModelEntity
    {
        public override void OnInitialized()
        {
        }
    }
}
