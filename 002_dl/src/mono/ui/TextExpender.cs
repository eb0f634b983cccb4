/*
 * Sealed subclass of TextExpender_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class TextExpender : TextExpender_Dll
    {
    }
}
