/*
 * Declares nine sealed classes with no members of their own, from SceneTicker through
 * CombineModelPreview, each inheriting the base that carries its name plus _Dll, so all their
 * behaviour comes from those bases.
 */
using game.mono.mono;

namespace mono.scene
{
    public sealed class SceneTicker : SceneTicker_Dll
    {
    }

    public sealed class SceneStarter : SceneStarter_Dll
    {
    }

    public sealed class PlaceRoot : PlaceRoot_Dll
    {
    }

    public sealed class PlaceAutoModeSetting : PlaceAutoModeSetting_Dll
    {
    }

    public sealed class Region : Region_Dll
    {
    }

    public sealed class Teleport : Teleport_Dll
    {
    }

    public sealed class WorldBossArea : WorldBossArea_Dll
    {
    }

    public sealed class EntityTicker : EntityTicker_Dll
    {
    }

    public sealed class CombineModelPreview : CombineModelPreview_Dll
    {
    }
}
