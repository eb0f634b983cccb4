/*
 * Host travel task: to a scene, to an entity, to a nearby location, or to a distant region.
 */
using pure.stateMachine;


namespace game.ai.machine
{
    public enum HostTaskType
    {
        GotoScene = 0,
        GotoEntity,
        GotoLocation, //近距离场景
        GotoRegion //大地图远距离
    }
}
