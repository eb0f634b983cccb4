/*
 * Attack data detail level: full by default, or simple.
 */
namespace game.ai.machine.vo
{
    public enum AttackVoInfoType
    {
        FullInfo = 0,
        SimpleInfo,
    }
}
