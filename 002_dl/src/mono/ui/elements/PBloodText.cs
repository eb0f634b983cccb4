/*
 * Sealed subclass of PBloodText_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui.elements
{
    public sealed class PBloodText : PBloodText_Dll
    {
    }
}
