/*
 * Declares sealed Icon3DSetting, adding no members to its base Icon3DSetting_Dll.
 */
using game.ui;

namespace mono.ui
{
    public sealed class Icon3DSetting : Icon3DSetting_Dll
    {
    }
}
