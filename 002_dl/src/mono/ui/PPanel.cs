/*
 * Sealed subclass of PPanel_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PPanel : PPanel_Dll
    {
    }
}
