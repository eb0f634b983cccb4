/*
 * Explicit values: Running is 1 and Success is 2, so 0 has no name.
 */
namespace game.lua
{
    public enum MissionStatus
    {
        Running = 1,
        Success = 2,
    }
}
