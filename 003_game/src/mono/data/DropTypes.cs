/*
 * Three drop enums: DropPickPolicy has no named members, and the other two are numbered from 0.
 */
namespace game.mono.data
{
    public enum DropPickPolicy
    {
    }

    public enum DropFxSourceType
    {
        None,
        Asset,
        Data,
    }

    public enum DropRotateMode
    {
        Random,
        Assign,
        Thrower,
    }
}
