/*
 * Declares sealed EventArea, EventAreaInvoke and AreaAction, each adding nothing to its _Dll base.
 */
using game.mono.area;

namespace mono.area
{
    public sealed class EventArea : EventArea_Dll
    {
    }

    public sealed class EventAreaInvoke : EventAreaInvoke_Dll
    {
    }

    public sealed class AreaAction : AreaAction_Dll
    {
    }
}
