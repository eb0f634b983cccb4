/*
 * Chooses where an effect faces: the preselected target point by default, the current facing, or
 * the host.
 */
namespace game
{
    namespace ai
    {
        namespace firefx
        {
            public enum FxLookMode
            {
                TargetPos = 0, //预选目标点
                Current, // 当前朝向
                Host,
            }
        }
    }
}
