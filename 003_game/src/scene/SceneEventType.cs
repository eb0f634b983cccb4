/*
 * Two scene event kinds: empty or loaded.
 */
namespace game.scene
{
    public enum SceneEventType
    {
        Empty,
        Loaded,
    }
}
