using game.ai.entity;
using game.manager;
using pure.lua;
using Xunit;

[Collection("engine")]
public class MakeTests
{
    [Fact]
    public void Lua_creates_an_entity_that_the_entity_manager_ticks_on_the_nav_layer()
    {
        World.Ready();
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.Create(9006)");
        var e = EntityManager.Find<LuaEntity>(9006);
        Assert.NotNull(e);
        e.MoveTo(new UnityEngine.Vector3(2, 0, 3));
        EntityManager.Update(4);
        EntityManager.Remove(e);
        Assert.Same(World.nav, e.navScene);
        Assert.Contains(e, SceneCenter.aoi is null ? null : Found(e));
    }

    static System.Collections.Generic.List<LuaEntity> Found(LuaEntity e)
    {
        var seen = new System.Collections.Generic.List<LuaEntity>();
        SceneCenter.aoi.GetObjectInArea(new UnityEngine.Rect(1, 2, 2, 2), seen);
        return seen;
    }
}
