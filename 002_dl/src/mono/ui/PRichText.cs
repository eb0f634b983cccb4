/*
 * Sealed subclass of PRichText_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PRichText : PRichText_Dll
    {
    }
}
