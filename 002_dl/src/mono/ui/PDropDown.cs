/*
 * Sealed subclass of PDropDown_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class PDropDown : PDropDown_Dll
    {
    }
}
