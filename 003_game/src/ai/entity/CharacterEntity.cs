/*
 * A sealed ModelEntity whose initialization hook is left empty.
 */
namespace game.ai.entity
{
    public sealed class CharacterEntity : ModelEntity
    {
        public override void OnInitialized()
        {
        }
    }
}
