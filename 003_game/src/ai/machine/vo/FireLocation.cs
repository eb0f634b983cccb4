using game;

namespace game.ai.machine.vo
{
    /// <summary>
    /// Where a shot is aimed: at the target by default, or at a position chosen by the caster.
    /// </summary>
    public enum FireLocation
    {
        Target = 0, //向目标投射目标
        AssignPosition, //向自己指定的位置投射目标
    }
}
