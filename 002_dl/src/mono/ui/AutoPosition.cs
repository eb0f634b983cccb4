/*
 * Declares sealed AutoPosition, adding no members to its base AutoPosition_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class AutoPosition : AutoPosition_Dll
    {
    }
}
