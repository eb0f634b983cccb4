/*
 * Sealed subclass of PBar_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class PBar : PBar_Dll
    {
    }
}
