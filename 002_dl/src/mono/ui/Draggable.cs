/*
 * Declares sealed Draggable, adding no members to its base Draggable_Dll.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class Draggable : Draggable_Dll
    {
    }
}
