/*
 * Sealed subclass of PGradientText_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PGradientText : PGradientText_Dll
    {
    }
}
