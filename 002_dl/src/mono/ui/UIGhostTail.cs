/*
 * Sealed subclass of UIGhostTail_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class UIGhostTail : UIGhostTail_Dll
    {
    }
}
