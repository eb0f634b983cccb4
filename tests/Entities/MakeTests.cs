/*
 * Creates an entity through the Lua bridge, moves it to (2, 0, 3) and ticks the entity manager. It
 * then checks that the entity sits on World's layer-0 navigator and that an aoi query over x 1–3,
 * z 2–4 finds it.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using pure.lua;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class MakeTests
{
    [Fact]
    public void Lua_creates_an_entity_that_the_entity_manager_ticks_on_the_nav_layer_and_the_aoi_finds()
    {
        World.Ready();
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.Create(9006)");
        var e = EntityManager.Find<LuaEntity>(9006);
        Assert.NotNull(e);
        e.MoveTo(new Vector3(2, 0, 3));
        EntityManager.Update(4);
        var seen = new List<LuaEntity>();
        SceneCenter.aoi.GetObjectInArea(new Rect(1, 2, 2, 2), seen);
        EntityManager.Remove(e);
        // navScene is compared before World.Leave destroys the navigator it should point at.
        Assert.Same(World.nav, e.navScene);
        World.Leave();
        Assert.Contains(e, seen);
    }
}
