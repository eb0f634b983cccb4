/*
 * Sealed subclass of TextPrint_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class TextPrint : TextPrint_Dll
    {
    }
}
