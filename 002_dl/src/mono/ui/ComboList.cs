/*
 * Declares sealed ComboList, adding no members to its base ComboList_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class ComboList : ComboList_Dll
    {
    }
}
