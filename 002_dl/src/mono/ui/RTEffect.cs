/*
 * Sealed subclass of RTEffect_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class RTEffect : RTEffect_Dll
    {
    }
}
