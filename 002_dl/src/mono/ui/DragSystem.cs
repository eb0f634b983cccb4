/*
 * Declares sealed DragSystem, adding no members to its base DragSystem_Dll.
 */
using pure.ui;

namespace mono.ui
{
    public sealed class DragSystem : DragSystem_Dll
    {
    }
}
