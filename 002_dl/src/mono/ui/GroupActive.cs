/*
 * Declares sealed GroupActive, adding no members to its base GroupActive_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class GroupActive : GroupActive_Dll
    {
    }
}
