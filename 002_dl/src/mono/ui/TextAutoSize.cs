/*
 * Sealed subclass of TextAutoSize_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class TextAutoSize : TextAutoSize_Dll
    {
    }
}
