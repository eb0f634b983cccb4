/*
 * An enum with a single member, Property, valued 0.
 */
namespace game.mono.data.npc
{
    public enum NpcItemType
    {
        Property,
    }
}
