/*
 * Sealed subclass of PortraitSkill_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PortraitSkill : PortraitSkill_Dll
    {
    }
}
