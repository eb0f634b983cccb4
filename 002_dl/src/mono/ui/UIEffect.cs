/*
 * Sealed subclass of UIEffect_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIEffect : UIEffect_Dll
    {
    }
}
