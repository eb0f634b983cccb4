/*
 * Sealed subclass of UIAnimation_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIAnimation : UIAnimation_Dll
    {
    }
}
