/*
 * Declares sealed NpcCart, adding no members to its base NpcCart_Dll.
 */
using game.mono.data.npc;

namespace mono.data
{
    public sealed class NpcCart : NpcCart_Dll
    {
    }
}
