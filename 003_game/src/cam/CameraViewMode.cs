/*
 * Three camera view modes: BIRD is 0, TPS is 1 and FPS is 2.
 */
namespace game.cam
{
    public enum CameraViewMode
    {
        BIRD,
        TPS,
        FPS,
    }
}
