/*
 * Sealed subclass of UITween_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class UITween : UITween_Dll
    {
    }
}
