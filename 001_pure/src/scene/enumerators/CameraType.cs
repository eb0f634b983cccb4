/*
 * Enum with three camera kinds: scene, UI scene and UI space.
 */
namespace pure.scene.enumerators
{
    public enum CameraType
    {
        SCENE,
        UI_SCENE,
        UI_SPACE
    }
}
