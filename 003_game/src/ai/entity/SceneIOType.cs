/*
 * Scene input type: default at zero, a click on the scene, or a win.
 */
namespace game.ai.entity
{
    public enum SceneIOType
    {
        Default = 0,
        ClickScene,
        Win,
    }
}
