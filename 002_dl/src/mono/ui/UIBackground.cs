/*
 * Sealed subclass of UIBackground_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIBackground : UIBackground_Dll
    {
    }
}
