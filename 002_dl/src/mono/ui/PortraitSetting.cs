/*
 * Sealed subclass of PortraitSetting_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PortraitSetting : PortraitSetting_Dll
    {
    }
}
