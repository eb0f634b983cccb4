/*
 * Sealed subclass of UIRichText_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UIRichText : UIRichText_Dll
    {
    }
}
