/*
 * Sealed subclass of RTSpace_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class RTSpace : RTSpace_Dll
    {
    }
}
