/*
 * Contract for any object that reports a SceneSpecialMode through read-only sceneMode.
 */
using game.scene;

namespace game
{
    public interface IControlBlocker
    {
        SceneSpecialMode sceneMode { get; }
    }
}
