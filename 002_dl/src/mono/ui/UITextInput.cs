/*
 * Sealed subclass of UITextInput_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class UITextInput : UITextInput_Dll
    {
    }
}
