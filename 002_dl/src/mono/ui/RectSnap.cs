/*
 * Sealed subclass of RectSnap_Dll; it adds no members and overrides nothing.
 */
using game.ui;

namespace mono.ui
{
    public sealed class RectSnap : RectSnap_Dll
    {
    }
}
