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

    public sealed class AreaSkill : AreaSkill_Dll
    {
    }

    public sealed class AreaSkillTrigger : AreaSkillTrigger_Dll
    {
    }

    public sealed class AreaFootEffect : AreaFootEffect_Dll
    {
    }

    public sealed class AreaFootPrint : AreaFootPrint_Dll
    {
    }

    public sealed class AreaFootScracth : AreaFootScracth_Dll
    {
    }

    public sealed class AreaTweenColor : AreaTweenColor_Dll
    {
    }

    public sealed class TerrainLayerArea : TerrainLayerArea_Dll
    {
    }

    public sealed class AreaRenderer : AreaRenderer_Dll
    {
    }

    public sealed class AreaRendererGroup : AreaRendererGroup_Dll
    {
    }
}
