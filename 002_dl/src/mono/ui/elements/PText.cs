/*
 * Sealed subclass of PText_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui.elements
{
    public sealed class PText : PText_Dll
    {
    }
}
