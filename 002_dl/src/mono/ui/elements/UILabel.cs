/*
 * Sealed subclass of UILabel_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui.elements
{
    public sealed class UILabel : UILabel_Dll
    {
    }
}
