/*
 * Sealed subclass of PIcon_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PIcon : PIcon_Dll
    {
    }
}
