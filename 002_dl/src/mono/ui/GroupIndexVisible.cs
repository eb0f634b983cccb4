/*
 * Declares sealed GroupIndexVisible, adding no members to its base GroupIndexVisible_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GroupIndexVisible : GroupIndexVisible_Dll
    {
    }
}
