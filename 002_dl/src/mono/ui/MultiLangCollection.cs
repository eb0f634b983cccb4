/*
 * Sealed subclass of MultiLangCollection_Dll; it adds no members and overrides nothing.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class MultiLangCollection : MultiLangCollection_Dll
    {
    }
}
