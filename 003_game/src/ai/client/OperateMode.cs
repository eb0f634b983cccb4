/*
 * Manual or automatic operation; this is the type of IModelEntity.opMode.
 */
namespace game.ai.client
{
    public enum OperateMode
    {
        Manual,
        Auto,
    }
}
