/*
 * Each test builds scene objects in code the way a prefab would carry them, activates them, and
 * steps frames with UiWorld.Frames or Engine.FramesUntil until a condition holds or the wait ends.
 * The tests share static state: World, EntityManager, SceneCenter's follow target, camera and AOI,
 * and the Lua state. Every test therefore removes its entities and destroys its objects before
 * asserting, so a failed assert does not leave them behind for the next test. Spawn makes
 * registered NPCs, and Area gives an object a 4 by 4 square EventArea.
 */
using System.Collections.Generic;
using System.Reflection;
using game.ai.entity;
using game.mono.area;
using game.ai.machine;
using game.ai.scenetree;
using game.lua;
using game.manager;
using game.mono.data;
using game.mono.mono;
using game.mono.range;
using game.physic;
using mono.area;
using mono.data;
using mono.scene;
using pure.lua;
using pure.utils.polygen;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in the "engine" collection run one at a time under xunit, which matters because they all
/// use the same static managers.
/// </summary>
[Collection("engine")]
public class MonoTests
{
    // An NPC placed in the scene as its prefab would be, registered at scene start and made from Lua.
    internal static IModelEntity Spawn(long id, Vector3 at, byte[] machineData, System.Action<NpcInstance> place = null)
    {
        World.Ready();
        var go = new GameObject("npc_" + id);
        go.transform.position = at;
        var npc = go.AddComponent<NpcInstance>();
        npc.id = id;
        npc.npcData = go.AddComponent<NpcData>();
        // Every spawned NPC gets the same npcId 501, so only the id passed in tells them apart.
        npc.npcData.npcId = 501;
        npc.physicData = go.AddComponent<PhysicData>();
        // Passing null machine data leaves the NPC with no machine component, for tests that only
        // need a placed entity.
        if (machineData != null)
        {
            npc.machineData = go.AddComponent<mono.ai.MachineData>();
            ((mono.ai.MachineData)npc.machineData).data = machineData;
        }
        // The callback runs after the data components exist but before OnSceneStart, so components
        // it adds, such as an escape group, are present when the instance starts.
        place?.Invoke(npc);
        npc.OnSceneStart();
        // The entity is read back from npc.entity after the Lua-side creation, so a null result
        // means creation did not attach one.
        BridgeCallEntity.CreateNpcInstance(id);
        return npc.entity;
    }

    [Fact]
    public void Npc_placed_from_data_is_spawned_from_lua_and_ticks_its_machine()
    {
        // The machine has one AIAct_SetMode action that sets mode to Run, so seeing Run shows the
        // machine was ticked.
        var entity = Spawn(0x7701, new Vector3(3, 0, 3), MachineNodeTests.OneActionMachine(typeof(AIAct_SetMode), "mode", (int)ActionMode.Run));
        Assert.NotNull(entity);
        var ran = UiWorld.Frames(() => entity.mode == ActionMode.Run);
        // The entity is removed before the asserts so a failure does not leave it registered.
        EntityManager.Remove(entity);
        // The entity must keep the spawn transform's position, (3, 0, 3).
        Assert.Equal(new Vector3(3, 0, 3), entity.position);
        Assert.True(ran);
    }

    [Fact]
    public void Entity_sent_from_lua_to_an_entrance_that_starts_after_another_lands_on_it()
    {
        World.Ready();
        var hero = new CharacterEntity { id = 0x7790 };
        EntityManager.Add(hero);
        hero.Initialize();
        // The move is requested before any entrance exists, so the request has to be held until
        // entrance 7702 starts.
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.MoveToEntrance(0x7790, 7702)");
        var points = new List<GameObject>();
        foreach (var (id, x) in new[] { (7701L, 4f), (7702L, 8f) })
        {
            var go = new GameObject("entrance_" + id);
            go.transform.position = new Vector3(x, 0, 2);
            var tel = go.AddComponent<Teleport>();
            tel.id = id;
            tel.type = TeleportType.Entrance;
            // Entrance 7701 at x 4 starts first; the hero must skip it and wait for 7702 at x 8.
            tel.OnSceneStart();
            points.Add(go);
        }
        // No frames are stepped after the loop, so the hero must already stand at (8, 0, 2) once
        // 7702's OnSceneStart returns.
        var at = hero.position;
        EntityManager.Remove(hero);
        foreach (var go in points) Object.DestroyImmediate(go);
        Assert.Equal(new Vector3(8, 0, 2), at);
    }

    [Fact]
    public void Event_area_ticked_by_its_scene_ticker_runs_its_area_action_for_an_npc_entering_and_reports_it_leaving()
    {
        var place = new GameObject("place");
        place.AddComponent<SceneTicker>();
        var go = new GameObject("area");
        // The area stays inactive while its components are configured and is activated only once
        // all of them are set.
        go.SetActive(false);
        go.transform.SetParent(place.transform, false);
        // Area(go, 0, 0) covers x and z from 0 to 4, so the NPC spawned at (2, 0, 2) starts inside
        // it and the move to (8, 0, 8) takes it out.
        Area(go, 0, 0);
        var invoke = go.AddComponent<EventAreaInvoke>();
        invoke.detectInView = false;
        invoke.detectFrame = 1;
        var seen = new List<bool>();
        // The listener filters on id 0x7702 so other entities in the shared world add nothing to
        // seen.
        invoke.AddListener((m, enter) => { if (((IModelEntity)m).id == 0x7702) seen.Add(enter); });
        var tb = new TreeBytes();
        // The area's act tree is a root with one SceneAct_SetNavLayer setting layer 5; navLayer 5
        // on the NPC shows the AreaAction ran for it.
        TreeBytes.Serialize(go.AddComponent<mono.data.SceneActData>(), tb.Tree(tb.Node(typeof(SceneActRoot), new object[0],
            tb.Node(typeof(SceneAct_SetNavLayer), new object[] { "layer", 5 }))));
        go.AddComponent<AreaAction>().invoker = invoke;
        go.SetActive(true);
        var npc = Spawn(0x7702, new Vector3(2, 0, 2), null);
        // The wait needs both the enter report and the layer change, because either one alone
        // would not show the area action ran.
        var entered = UiWorld.Frames(() => seen.Count == 1 && npc.navLayer == 5);
        npc.MoveTo(new Vector3(8, 0, 8));
        var left = UiWorld.Frames(() => seen.Count == 2);
        EntityManager.Remove(npc);
        Object.DestroyImmediate(place);
        Assert.True(entered && left);
        // Exactly one enter (true) and then one leave (false) must be reported.
        Assert.Equal(new[] { true, false }, seen);
    }

    [Fact]
    public void Region_act_of_an_area_tells_lua_the_region_found_through_the_scene_id_collection_when_the_player_enters()
    {
        World.Ready();
        // The Lua module field_center is replaced by a table whose enterRegion stores the id it
        // receives in the global region_in.
        LuaManager.luaState.DoString("package.loaded.field_center = {enterRegion = function(id) region_in = id end}");
        LuaManager.onPreReload?.Invoke();
        var place = new GameObject("place");
        place.AddComponent<SceneTicker>();
        var region = place.AddComponent<Region>();
        region.id = 0x7708;
        var ids = place.AddComponent<InstanceIdCollection>();
        // InstancePair is nonpublic, so the id collection's private _list is built by reflection
        // with one pair mapping scene id 31 to the Region.
        var pairType = typeof(pure.scene.InstanceIdCollection_Dll).GetNestedType("InstancePair", BindingFlags.NonPublic);
        var pairs = System.Array.CreateInstance(pairType, 1);
        pairs.SetValue(System.Activator.CreateInstance(pairType), 0);
        pairType.GetField("id").SetValue(pairs.GetValue(0), 31);
        pairType.GetField("obj").SetValue(pairs.GetValue(0), region);
        typeof(pure.scene.InstanceIdCollection_Dll).GetField("_list", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ids, pairs);
        var go = new GameObject("area");
        go.SetActive(false);
        go.transform.SetParent(place.transform, false);
        // This area covers 50 to 54 on both axes, and the hero is later moved to (52, 0, 52),
        // inside it.
        Area(go, 50, 50);
        var invoke = go.AddComponent<EventAreaInvoke>();
        // Host group mode on the invoker and forHost on the action go with the hero that carries
        // Aux_ClientHost and is the follow target.
        invoke.groupMode = EventAreaInvoke_Dll.GroupMode.Host;
        invoke.detectInView = false;
        invoke.detectFrame = 1;
        var tb = new TreeBytes();
        TreeBytes.Serialize(go.AddComponent<mono.data.SceneActData>(), tb.Tree(tb.Node(typeof(SceneActRoot), new object[0],
            tb.Node(typeof(dl.ai.scene.SceneAct_PlayerEnterRegion), new object[] { "region", 31 }))));
        var action = go.AddComponent<AreaAction>();
        action.invoker = invoke;
        action.forHost = true;
        go.SetActive(true);
        var hero = new CharacterEntity { id = 0x7709, entityType = EntityType.Player };
        EntityManager.Add(hero);
        hero.Initialize();
        hero.Attach(new game.ai.client.Aux_ClientHost());
        SceneCenter.followTarget = hero;
        var g = LuaManager.luaState.Global;
        hero.MoveTo(new Vector3(52, 0, 52));
        var entered = UiWorld.Frames(() => g.Get<long>("region_in") == 0x7708);
        // The follow target is cleared and the objects destroyed before asserting, so no later
        // test sees them.
        SceneCenter.followTarget = null;
        EntityManager.Remove(hero);
        Object.DestroyImmediate(place);
        LuaManager.onPreReload?.Invoke();
        Assert.True(entered);
    }

    [Fact]
    public void Scene_starter_runs_its_start_up_tree_once_the_followed_npc_exists()
    {
        var place = new GameObject("place");
        // The place stays inactive until PlaceRoot, the act data and the starter are all added.
        place.SetActive(false);
        place.AddComponent<PlaceRoot>();
        var tb = new TreeBytes();
        var acts = place.AddComponent<mono.data.SceneActData>();
        TreeBytes.Serialize(acts, tb.Tree(tb.Node(typeof(SceneActRoot), new object[0],
            tb.Node(typeof(SceneAct_SetNavLayer), new object[] { "layer", 5 }))));
        place.AddComponent<SceneStarter>().action = acts;
        place.SetActive(true);
        // The starter is read from SceneCenter.root, so activating the place with its PlaceRoot
        // must have set that root.
        var starter = SceneCenter.root.GetComponent<SceneStarter_Dll>();
        // StartAction is called before the hero exists, so the layer-5 act can only take effect
        // once the spawned NPC becomes the follow target.
        starter.StartAction();
        var hero = Spawn(0x7703, Vector3.zero, null);
        SceneCenter.followTarget = hero;
        var ran = UiWorld.Frames(() => hero.navLayer == 5);
        SceneCenter.followTarget = null;
        EntityManager.Remove(hero);
        Object.DestroyImmediate(place);
        Assert.True(ran);
    }

    [Fact]
    public void Sector_sight_over_the_scene_aoi_finds_the_npc_ahead_and_not_the_one_behind()
    {
        var viewer = Spawn(0x7704, new Vector3(30, 0, 30), null);
        var ahead = Spawn(0x7705, new Vector3(30, 0, 33), null);
        var behind = Spawn(0x7706, new Vector3(30, 0, 27), null);
        // The condition never holds, so this just steps 50 frames to let the scene AOI take in the
        // three NPCs.
        UiWorld.Frames(() => false, 50);
        var found = new List<IModelEntity>();
        // The sector has radius 5 and angle 90. Ahead is 3 units along +z and behind is 3 units
        // along -z, both within 5, so only the sector's facing can tell them apart.
        new SightData(SightShape.Sector, 5, 90).GetInsight(new SightSearch { aoi = SceneCenter.aoi, agent = SightAgent.Agent(viewer), work = SightWork.CanSee }, found);
        foreach (var e in new[] { viewer, ahead, behind }) EntityManager.Remove(e);
        Assert.Contains(ahead, found);
        Assert.DoesNotContain(behind, found);
    }

    [Fact]
    public void Npc_flees_to_a_random_point_of_an_escape_area_far_enough_from_the_threat()
    {
        // Near covers x 40 to 44 and far covers x 60 to 64, both with z from 40 to 44, and the NPC
        // at (41, 0, 41) stands inside near.
        var near = Area(new GameObject("near"), 40, 40);
        var far = Area(new GameObject("far"), 60, 40);
        var npc = Spawn(0x7707, new Vector3(41, 0, 41), null, n =>
        {
            n.escapeGroup = n.gameObject.AddComponent<EscapeGroup>();
            n.escapeGroup.areas = new EventArea_Dll[] { near, far };
        });
        // The escape group is read through the entity's Aux_Npc attach, which shows the group
        // placed on the instance reached the entity.
        var group = npc.GetAttach<Aux_Npc>().escapeGroup;
        EntityManager.Remove(npc);
        // With a distance of 10, near cannot serve, but every point of far is at least 19 away
        // from (41, 41), so a point inside far is returned.
        Assert.True(group.TryGetEscapePosition(npc.position, 10, out var at));
        Assert.True(far.InRange(at));
        // Far's most distant corner, (64, 44), is about 23.2 from (41, 41), which is under 40, so
        // no area qualifies and the call fails.
        Assert.False(group.TryGetEscapePosition(npc.position, 40, out _));
    }

    [Fact]
    public void Weather_under_the_scene_ticker_blends_the_scene_light_to_the_picked_weather()
    {
        var place = new GameObject("place");
        place.AddComponent<SceneTicker>();
        var sun = new GameObject("sun").AddComponent<Light>();
        sun.color = Color.white;
        var go = new GameObject("weather");
        go.SetActive(false);
        go.transform.SetParent(place.transform, false);
        var weather = go.AddComponent<mono.fx.WeatherManager>();
        // The white level has weight 0, so the test expects a random pick to choose the red level.
        weather.levels = new[] { new game.mono.fx.WeatherManager_Dll.Weather { light = Color.white, weight = 0 }, new game.mono.fx.WeatherManager_Dll.Weather { light = Color.red } };
        weather.lights = new[] { new game.mono.fx.WeatherManager_Dll.LightCurve { light = sun, mode = game.mono.fx.WeatherManager_Dll.UpdateMode.RandomWeather } };
        weather.updateMode = game.mono.fx.WeatherManager_Dll.UpdateMode.RandomWeather;
        // The 0.05 duration lets the blend reach pure red within a few frames.
        weather.duration = 0.05f;
        weather.cameraFollow = new Transform[0];
        go.SetActive(true);
        var red = UiWorld.Frames(() => sun.color == Color.red);
        Object.DestroyImmediate(place);
        Assert.True(red);
    }

    [Fact]
    public void Rain_drop_splashes_where_its_ray_first_hits_a_collider_on_the_rain_layer()
    {
        // The rain test uses Engine.FramesUntil directly, so it starts the engine itself.
        Engine.Start();
        // Boxes 10 wide with their top at the given height: a deeper one and the ground on the
        // rain's layer 31, and a higher one on layer 0 that the rain must pass through.
        var boxes = new List<GameObject>();
        // Each capsule has radius 5 and its centre 5 below the given top, so the tops sit at -2, 0
        // and 3. A ray cast down from y 6 would meet the layer-0 top at 3 first unless the rain
        // skips that layer.
        foreach (var (layer, top) in new[] { (31, -2f), (31, 0f), (0, 3f) })
        {
            var box = new GameObject("box") { layer = layer };
            box.transform.position = new Vector3(0, top - 5, 0);
            box.AddComponent<CapsuleCollider>().radius = 5;
            boxes.Add(box);
        }
        var splash = new GameObject("splash");
        // The splash template stays inactive, and its spawned copies are found by the name
        // "splash(Clone)".
        splash.SetActive(false);
        var go = new GameObject("rain");
        go.SetActive(false);
        go.transform.position = new Vector3(0, 6, 0);
        // Rotating 90 degrees about x points the rain object's forward axis straight down.
        go.transform.rotation = Quaternion.Euler(90, 0, 0);
        var rain = go.AddComponent<mono.fx.RainDropHit>();
        rain.prefab = splash;
        // A zero interval range lets drops fall without waiting between them.
        rain.intervalRange = Vector2.zero;
        go.SetActive(true);
        Transform hit = null;
        var splashed = Engine.FramesUntil(() => (hit = System.Array.Find(Object.FindObjectsOfType<Transform>(), t => t.name == "splash(Clone)")) != null);
        // If nothing splashed, y is NaN, and the precision compare below cannot pass.
        var y = hit ? hit.position.y : float.NaN;
        Object.DestroyImmediate(go);
        boxes.ForEach(Object.DestroyImmediate);
        Assert.True(splashed);
        // The splash must land on the layer-31 top at y 0, to three decimal places, and not on the
        // higher layer-0 top at 3.
        Assert.Equal(0f, y, 3);
    }

    [Fact]
    public void Event_area_in_list_mode_reports_the_listed_npc_entering_past_an_empty_slot_in_its_list()
    {
        NpcInstance inst = null;
        // The place callback captures the NpcInstance so it can be put into the area's npc list.
        var npc = Spawn(0x7712, new Vector3(62, 0, 62), null, n => inst = n);
        var place = new GameObject("place");
        place.AddComponent<SceneTicker>();
        var go = new GameObject("area");
        go.SetActive(false);
        go.transform.SetParent(place.transform, false);
        Area(go, 60, 60);
        var invoke = go.AddComponent<EventAreaInvoke>();
        invoke.groupMode = EventAreaInvoke_Dll.GroupMode.List;
        // The null first slot means list handling must pass over an empty entry to reach the NPC,
        // which stands at (62, 0, 62), inside the area from 60 to 64.
        invoke.npcList = new game.mono.data.npc.NpcInstance_Dll[] { null, inst };
        invoke.detectInView = false;
        invoke.detectFrame = 1;
        var seen = new List<bool>();
        invoke.AddListener((m, enter) => { if (((IModelEntity)m).id == 0x7712) seen.Add(enter); });
        go.SetActive(true);
        var entered = UiWorld.Frames(() => seen.Count == 1);
        EntityManager.Remove(npc);
        Object.DestroyImmediate(place);
        Assert.True(entered);
        // The NPC never moves, so only one enter and no leave is expected.
        Assert.Equal(new[] { true }, seen);
    }

    [Fact]
    public void Plant_group_left_without_gpu_instancing_merges_every_plant_into_its_own_mesh_once_seen()
    {
        World.Ready();
        var cam = new GameObject("cam").AddComponent<Camera>();
        // The camera hangs 10 above (2, 2) looking straight down on the 0 to 4 area, so the plant
        // group is in view.
        cam.transform.position = new Vector3(2, 10, 2);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        SceneCenter.mainCamera = cam;
        var leaf = new GameObject("leaf");
        var mesh = new Mesh();
        // The leaf mesh is a single triangle with 3 vertices, which is what the final vertex count
        // is measured in.
        mesh.vertices = new[] { Vector3.zero, Vector3.up, Vector3.right };
        mesh.triangles = new[] { 0, 1, 2 };
        leaf.AddComponent<MeshFilter>().sharedMesh = mesh;
        var place = new GameObject("place");
        place.AddComponent<SceneTicker>();
        var go = new GameObject("plants");
        go.SetActive(false);
        go.transform.SetParent(place.transform, false);
        var filter = go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        var plants = go.AddComponent<mono.plant.PlantGroup>();
        var t = typeof(game.mono.plant.PlantGroup_Dll);
        const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
        // The samples, material and area are private fields of PlantGroup_Dll, so they are set by
        // reflection.
        t.GetField("_samples", field).SetValue(plants, new[] { new game.mono.plant.PlantGroup_Dll.Sample { prefab = leaf } });
        t.GetField("_material", field).SetValue(plants, new Material(Shader.Find("Pure/VertLit/PlantGroup")));
        t.GetField("_area", field).SetValue(plants, Area(go, 0, 0));
        go.SetActive(true);
        // The Mesh converts to bool through Unity's object check, so the wait ends once the filter
        // holds a mesh.
        var built = Engine.FramesUntil(() => filter.sharedMesh);
        var count = filter.sharedMesh ? filter.sharedMesh.vertexCount : 0;
        Object.DestroyImmediate(place);
        Object.DestroyImmediate(leaf);
        Object.DestroyImmediate(cam.gameObject);
        SceneCenter.mainCamera = null;
        Assert.True(built);
        // The test expects ten plants, each adding the leaf's 3 vertices, for 30 in all.
        Assert.Equal(10 * 3, count);
    }

    /// <summary>
    /// Builds a square EventArea with its corner at (x, z) and 4 on each side, from two triangles
    /// fanned from contour vertex 0. Bounds match the square, so Area(go, 60, 40) covers x 60 to 64
    /// and z 40 to 44. It returns the component for tests that use it directly.
    /// </summary>
    static EventArea Area(GameObject go, float x, float z)
    {
        var area = go.AddComponent<EventArea>();
        area.contours = new[] { V(x, z), V(x + 4, z), V(x + 4, z + 4), V(x, z + 4) };
        area.triangles = new[] { new Triangle { a = 0, b = 1, c = 2 }, new Triangle { a = 0, b = 2, c = 3 } };
        area.bounds = new Rect(x, z, 4, 4);
        return area;
    }

    static Vertex V(float x, float z)
    {
        return new Vertex { x = x, z = z };
    }
}
