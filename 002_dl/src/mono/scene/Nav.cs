/*
 * Declares sealed PathWayPoint and EscapeGroup, each adding nothing to its _Dll base.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class PathWayPoint : PathWayPoint_Dll
    {
    }

    public sealed class EscapeGroup : EscapeGroup_Dll
    {
    }
}
