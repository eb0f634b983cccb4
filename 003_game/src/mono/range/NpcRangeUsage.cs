/*
 * What an NPC range is used for: chase, call help, investigate.
 */
namespace game.mono.range
{
    public enum NpcRangeUsage
    {
        Chase,
        CallHelp,
        Investigate,
    }
}
