/*
 * Sealed subclass of UITextArea_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UITextArea : UITextArea_Dll
    {
    }
}
