/*
 * Drives the Lua bridge from both sides. Each fact runs Lua through LuaManager.luaState to define
 * bridge tables or call exposed game types, then ticks entities and checks what Lua stored in
 * globals or what changed on entities, stations, bosses or the asset catalog. Hero builds the
 * entities the facts use as hosts, hitters or targets. Facts that replace a bridge table call
 * LuaManager.onPreReload before and after, and entities and objects are removed before the
 * asserts, so a failed check does not leave them in the shared engine state.
 */
using game.ai.client;
using game.ai.entity;
using game.manager;
using game.mono.data;
using pure.assetdb;
using pure.lua;
using pure.utils.polygen;
using UnityEngine;
using Xunit;
using HashCode = pure.utils.mathTools.HashCode;

[Collection("engine")]
public class BridgeTests
{
    /// <summary>
    /// Adds the entity to EntityManager before Initialize and returns it initialized; each caller
    /// removes it itself.
    /// </summary>
    static CharacterEntity Hero(long id)
    {
        var e = new CharacterEntity { id = id };
        EntityManager.Add(e);
        e.Initialize();
        return e;
    }

    [Fact]
    public void Host_sender_and_lua_actions_on_unknown_entities_notify_lua_through_bridge_notify()
    {
        World.Ready();
        // Each notify handler stores its arguments in a Lua global; op keeps only the first
        // operation list, because the or keeps an earlier value.
        LuaManager.luaState.DoString("local b = package.loaded.bridge_notify or {} package.loaded.bridge_notify = b\n" +
            "b.notify_transform = function(pos, orient, frame, id, source, mode) moved = {x = pos.x, id = id, mode = mode} end\n" +
            "b.notify_missing = function(ids) missing = ids end\n" +
            "b.notify_operation = function(list, send) op = op or list.Count .. ' ' .. list[0].code .. ' ' .. tostring(send) end\n" +
            "b.notify_terrainlayer = function() end b.notify_animator = function() end b.notify_task = function() end");
        // Drops any binding to an earlier bridge_notify table, so the table defined above is the
        // one called.
        LuaManager.onPreReload?.Invoke();
        var hero = Hero(9301);
        // Client leading, the server info sender and the client host set up the hero whose move
        // and operations are then expected in notify_transform and notify_operation.
        hero.aiLeader = AILeading.ByClient;
        hero.Attach(new Aux_ServerInfoSender { source = "Data_Character" });
        hero.Attach(new Aux_ClientHost());
        SceneIO.Init(hero, SceneIOType.Default);
        // Both actions target ids 9399 and 9398, which no entity has, and the test expects both to
        // reach notify_missing.
        LuaManager.luaState.DoString("local a = CS.game.ai.client.Action_FireDone() a.id = 9399 a:Execute()\n" +
            "local h = CS.game.ai.client.Action_HitColor() h.id = 9398 h:Execute()");
        hero.MoveTo(new Vector3(3, 0, 0));
        var lua = LuaManager.luaState;
        var now = 10.0;
        // Each frame advances the entity clock by 0.1 from 10.0, and the loop stops once Lua has
        // set missing.
        Engine.FramesUntil(() => { EntityManager.Update(now += 0.1); return lua.Global.Get<object>("missing") != null; });
        EntityManager.Remove(hero);
        LuaManager.onPreReload?.Invoke(); // drop the bindings to these tables, as a Lua reload does
        // moved.x is 3.0 from the MoveTo above, and moved.id is the hero's id.
        Assert.Equal("3.0 9301 0", lua.DoString<string>("return moved and moved.x .. ' ' .. moved.id .. ' ' .. moved.mode"));
        Assert.Equal("5 1 false", lua.Global.Get<string>("op"));
        var ids = lua.Global.Get<long[]>("missing");
        // The missing ids are sorted before comparing, so the order in which they arrive does not
        // matter.
        Assert.Equal(new[] { 9398L, 9399L }, System.Linq.Enumerable.OrderBy(ids, x => x));
    }

    [Fact]
    public void Player_hit_from_lua_takes_the_hitter_as_focus_only_while_auto_fight_bridge_fights_back()
    {
        World.Ready();
        // getFightBack returns the global fight_back, so the Lua lines below can switch it between
        // hits; hit(a, b) runs a hit with a as sideA and b as sideB.
        LuaManager.luaState.DoString("package.loaded.auto_fight_bridge = {getFightBack = function() return fight_back end}\n" +
            "hit = function(a, b) local h = CS.game.ai.client.Action_HitInfo() h.sideA = a h.sideB = b h:Execute() end");
        LuaManager.onPreReload?.Invoke();
        var hero = Hero(9311);
        var a = Hero(9312);
        var b = Hero(9313);
        // Both hitters are players, and the hero is the follow target.
        a.entityType = b.entityType = EntityType.Player;
        SceneCenter.followTarget = hero;
        // With fight_back false, the hero takes no focus.
        LuaManager.luaState.DoString("fight_back = false hit(9312, 9311)");
        var ignored = hero.targets.Get(TargetType.HostFocus);
        // With fight_back true, 9312 hits first and 9313 second, and the focus stays on the first
        // hitter.
        LuaManager.luaState.DoString("fight_back = true hit(9312, 9311) hit(9313, 9311)");
        var focus = hero.targets.Get(TargetType.HostFocus);
        SceneCenter.followTarget = null;
        LuaManager.onPreReload?.Invoke();
        foreach (var e in new[] { hero, a, b }) EntityManager.Remove(e);
        Assert.Null(ignored);
        Assert.Same(a, focus);
    }

    [Fact]
    public void Lua_enters_a_station_that_a_summoned_npc_model_registers_and_finds_its_nearest_point()
    {
        World.Ready();
        UiWorld.Ready();
        // The prefab carries an NPC with a one-action machine that sets mode Idle, and a station
        // 41 with no actions and a range of radius 1.
        var prefab = UiWorld.Prefab("Assets/Res/Npc/Ferry.prefab", "ferry", typeof(mono.data.NpcInstance), typeof(mono.data.NpcData), typeof(mono.data.PhysicData), typeof(mono.data.NpcFuncStation));
        prefab.transform.SetParent(null, false);
        var machine = prefab.AddComponent<mono.ai.MachineData>();
        machine.data = MachineNodeTests.OneActionMachine(typeof(game.ai.machine.AIAct_SetMode), "mode", (int)ActionMode.Idle);
        prefab.GetComponent<mono.data.NpcInstance>().machineData = machine;
        var station = prefab.GetComponent<mono.data.NpcFuncStation>();
        station.stationId = 41;
        station.action = new game.mono.data.QuickMoveAction[0];
        station.range = new game.mono.range.Range_Data { radius = 1 };
        var lua = LuaManager.luaState;
        // 9321 is the Lua host and 9322 the summoned ferry; UseStation on 42, which no prefab
        // defines, must report false, while entering 41 sets entered.
        lua.DoString("CS.game.lua.BridgeCallEntity.Create(9321)\n" +
            "CS.game.lua.BridgeCallEntity.CreateSummon(9321, {id = 9322, prefab = 'Assets/Res/Npc/Ferry.prefab', duetime = 0})\n" +
            "CS.game.lua.StationManager.UseStation(9321, 42, function(ok) used = ok end)\n" +
            "CS.game.lua.StationManager.EnterStation(9321, 41, function(ok) entered = ok end)");
        var host = EntityManager.Find<LuaEntity>(9321);
        // Frames run until the enter callback has set entered.
        var entered = UiWorld.Frames(() => lua.Global.Get<bool>("entered"));
        var npc = EntityManager.Find<IModelEntity>(9322);
        // GetNearestPoint must fail before Register(41) and succeed after it, leaving the point in
        // near; the chunk returns true only for that order.
        var near = lua.DoString<bool>("local ok = CS.game.lua.StationManager.GetNearestPoint(9321) CS.game.lua.StationManager.Register(41)\n" +
            "local ok2, p = CS.game.lua.StationManager.GetNearestPoint(9321) near = p return not ok and ok2");
        var point = lua.Global.Get<Vector3>("near");
        var used = lua.DoString<object>("return used");
        if (npc != null) EntityManager.Remove(npc);
        EntityManager.Remove(host);
        Object.DestroyImmediate(prefab);
        Assert.Equal(false, used);
        Assert.True(entered);
        // After entering, the host must stand between radius + 0.49 and radius + 1.51 from the npc
        // on the x-z plane; the nearest point obeys the same bound.
        Assert.InRange(Vector2.Distance(new Vector2(host.position.x, host.position.z), new Vector2(npc.position.x, npc.position.z)), npc.radius + 0.49f, npc.radius + 1.51f);
        Assert.True(near);
        Assert.InRange(Vector2.Distance(new Vector2(point.x, point.z), new Vector2(npc.position.x, npc.position.z)), npc.radius + 0.49f, npc.radius + 1.51f);
    }

    [Fact]
    public void Lua_starts_a_world_boss_on_its_area_and_its_remover_hides_the_boss()
    {
        World.Ready();
        var go = new GameObject("boss");
        // The object is inactive while its data components are attached, then activated and
        // started as a scene object, so the NpcInstance has an entity to read below.
        go.SetActive(false);
        var inst = go.AddComponent<mono.data.NpcInstance>();
        inst.id = 9331;
        inst.npcData = go.AddComponent<mono.data.NpcData>();
        inst.npcData.npcId = 51;
        inst.physicData = go.AddComponent<mono.data.PhysicData>();
        go.SetActive(true);
        inst.OnSceneStart();
        var area = new GameObject("boss_area");
        var ea = area.AddComponent<mono.area.EventArea>();
        // The area is one triangle with corners (10,10), (12,10) and (10,12); any point inside it
        // has x >= 10, z >= 10 and x + z <= 22, which the placement assert checks.
        ea.contours = new[] { new Vertex { x = 10, z = 10 }, new Vertex { x = 12, z = 10 }, new Vertex { x = 10, z = 12 } };
        ea.triangles = new[] { new Triangle { a = 0, b = 1, c = 2 } };
        area.AddComponent<mono.scene.WorldBossArea>().bossList = new[] { 51 };
        var lua = LuaManager.luaState;
        // The first start of boss 51 returns its npc id 9331; a second start while it runs returns
        // -1, and so does boss 52, which no area lists.
        var ids = lua.DoString("local first = CS.game.lua.WorldBossCreator_Template(51):Start()\n" +
            "local again = CS.game.lua.WorldBossCreator_Template(51):Start()\n" +
            "local other = CS.game.lua.WorldBossCreator_Template(52):Start()\n" +
            "return first, again, other");
        var boss = inst.entity;
        var placed = boss.position;
        Assert.True(boss.visible && placed.x >= 10 && placed.z >= 10 && placed.x + placed.z <= 22, placed.ToString());
        Assert.Equal(ActionMode.Idle, boss.mode);
        // The remover must hide the boss and set its mode to InActivate.
        lua.DoString("CS.game.lua.WorldBossRemover_Template(51):Execute()");
        // The remover aborted the creator before it ticked, so the npc can be made again.
        var remade = lua.DoString("return CS.game.lua.WorldBossCreator_Template(51):Start()")[0];
        // A second removal takes down the remade boss before cleanup.
        lua.DoString("CS.game.lua.WorldBossRemover_Template(51):Execute()");
        if (boss != null) EntityManager.Remove(boss);
        Object.DestroyImmediate(go);
        Object.DestroyImmediate(area);
        Assert.Equal(new object[] { 9331L, -1L, -1L }, ids);
        Assert.Equal(9331L, remade);
        Assert.False(boss.visible);
        Assert.Equal(ActionMode.InActivate, boss.mode);
    }

    [Fact]
    public void Lua_turns_a_prefab_name_into_its_catalog_guid_and_back_to_its_path()
    {
        Engine.Start();
        LuaManager.Init();
        var before = AssetDB.instance;
        var db = new AssetDB();
        // The test catalog holds two prefabs with distinct guids; it is swapped in and the
        // previous instance is restored before the assert.
        db.Add(AssetType.Prefab, new Asset_Prefab { file = "Assets/Res/Npc/Ogre.prefab", bundleName = "", guid = new HashCode(7, 1) });
        db.Add(AssetType.Prefab, new Asset_Prefab { file = "Assets/Res/Npc/Troll.prefab", bundleName = "", guid = new HashCode(7, 2) });
        AssetDB.SetInstance(db);
        // A short name and a full path both round-trip to the full path, and an unknown name gives
        // an empty string.
        var paths = LuaManager.luaState.DoString("local A = CS.game.lua.BridgeCallAsset\n" +
            "return A.PrefabGuidToPath(A.PrefabPathToGuid('Troll')), A.PrefabGuidToPath(A.PrefabPathToGuid('Assets/Res/Npc/Ogre.prefab')), A.PrefabGuidToPath(A.PrefabPathToGuid('Elf'))");
        AssetDB.SetInstance(before);
        Assert.Equal(new object[] { "Assets/Res/Npc/Troll.prefab", "Assets/Res/Npc/Ogre.prefab", "" }, paths);
    }

    [Fact]
    public void Quick_move_with_a_callback_holds_the_plot_lock_until_its_act_completes()
    {
        World.Ready();
        var go = new GameObject("quick");
        var tb = new TreeBytes();
        var acts = go.AddComponent<mono.data.SceneActData>();
        // The act tree is a SceneActRoot with one SetNavLayer child whose layer field is 5, stored
        // the way the engine's serializer fills the component.
        TreeBytes.Serialize(acts, tb.Tree(tb.Node(typeof(game.ai.scenetree.SceneActRoot), new object[0],
            tb.Node(typeof(game.ai.scenetree.SceneAct_SetNavLayer), new object[] { "layer", 5 }))));
        var hero = Hero(9341);
        // Locker counts are measured relative to this value.
        var lockers = game.scene.SceneManager.GetLockerCount();
        bool? done = null;
        // Attaching the quick move must take one plot lock at once; the callback stores whether
        // the act completed.
        hero.Attach(new game.ai.auxliliary.Aux_QuickMove(new game.mono.data.QuickMoveAction { source = acts }, ok => done = ok));
        var held = (game.scene.SceneManager.GetLockerCount() - lockers, game.scene.SceneManager.specialMode);
        // The act's preloader ticks on the main thread.
        for (var now = 1; now < 4; now++) { EntityManager.mainThread.Execute(now); EntityManager.Update(now); }
        // After three ticks the act must have reported success and given its lock back.
        var released = game.scene.SceneManager.GetLockerCount() - lockers;
        EntityManager.Remove(hero);
        Object.DestroyImmediate(go);
        Assert.Equal((1, game.scene.SceneSpecialMode.Plot), held);
        Assert.True(done);
        Assert.Equal(0, released);
    }
}
