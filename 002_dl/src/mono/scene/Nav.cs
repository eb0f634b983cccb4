using game.mono.mono;

namespace mono.scene
{
    public sealed class JumpArea : JumpArea_Dll
    {
    }

    public sealed class NavTriangleUpdator : NavTriangleUpdator_Dll
    {
    }

    public sealed class PathWayPoint : PathWayPoint_Dll
    {
    }

    public sealed class EscapeGroup : EscapeGroup_Dll
    {
    }
}
