/*
 * Sealed subclass of ScrollRect_Dll under the name ScrollView, adding no members.
 */
using pure.ui;

namespace mono.ui.elements
{
    public sealed class ScrollView : ScrollRect_Dll
    {
    }
}
