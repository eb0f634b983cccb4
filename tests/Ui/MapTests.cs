/*
 * Checks the map widgets against a scene built through Lua: a player entity followed by the
 * camera, whose map sprite is a 400 by 400 texture. The minimap, world map, escort route and guide
 * path tests open a panel prefab, let a MapControl tick each frame, and compare what is drawn or
 * ordered with positions worked out from the scene. The place and mask tests use bare components.
 * Values are captured before cleanup and asserted after it, so a failed check still removes
 * entities, objects and open panels from the shared engine.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.ai.machine;
using game.manager;
using game.mediator;
using game.mediator.enums;
using game.mono.range;
using game.ui;
using pure.lua;
using pure.utils.polygen;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("engine")]
public class MapTests
{
    // The scene's camera with its map sprite, and the player the camera follows, created from Lua.
    static (GameObject cam, IModelEntity player) Scene(long id, Vector3 at)
    {
        World.Ready();
        UiWorld.Ready();
        var cam = World.Camera(Sprite.Create(new Texture2D(400, 400, TextureFormat.ARGB32, false), new Rect(0, 0, 400, 400), new Vector2(0.5f, 0.5f))).gameObject;
        // Entity creation and placement go through the Lua bridge, so the entity is looked up by
        // id from EntityManager afterwards rather than returned.
        LuaManager.luaState.DoString($"CS.game.lua.BridgeCallEntity.Create({id}) CS.game.lua.BridgeCallEntity.MoveTo({id}, CS.UnityEngine.Vector3({at.x}, {at.y}, {at.z}))");
        var player = EntityManager.Find<IModelEntity>(id);
        // Map positions in these tests are measured from this followed player.
        SceneCenter.followTarget = player;
        return (cam, player);
    }

    [Fact]
    public void Minimap_shows_the_icon_of_a_scene_npc_made_from_lua_where_it_stands_from_the_player()
    {
        var (cam, player) = Scene(9401, new Vector3(10, 0, 10));
        var view = UiWorld.Prefab("Assets/Res/UI/MiniMap.prefab", "MiniMapView", typeof(mono.ui.PPanel));
        var map = UiWorld.Child(view, "Map", typeof(mono.ui.MapControl)).GetComponent<mono.ui.MapControl>();
        // ByFrame ticks the map each frame, which the frame-based waits below rely on.
        map.tick = MapControl_Dll.TickMode.ByFrame;
        UiWorld.Child(map.gameObject, "Image", typeof(mono.ui.MapImage)).GetComponent<mono.ui.MapImage>().follow = true;
        var icons = UiWorld.Child(map.gameObject, "Icons", typeof(mono.ui.MapContainer));
        ((RectTransform)icons.transform).sizeDelta = new Vector2(100, 100);
        // The icon container is private; pointing it at the Icons transform is what puts the icon
        // under the Icons/ path searched below.
        typeof(MapContainer_Dll).GetField("_container", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(icons.GetComponent<MapContainer_Dll>(), icons.transform);
        var npc = new GameObject("npc");
        // The NPC stands at (14, 0, 12) against the player's (10, 0, 10): x 14 - 10 = 4 and z 12 -
        // 10 = 2 give the offset the final assertion scales.
        npc.transform.position = new Vector3(14, 0, 12);
        var inst = npc.AddComponent<mono.data.NpcInstance>();
        inst.id = 9402;
        inst.npcData = npc.AddComponent<mono.data.NpcData>();
        inst.physicData = npc.AddComponent<mono.data.PhysicData>();
        var gen = npc.AddComponent<mono.ui.MapIconGen_Simple>();
        gen.styles = new[] { new MapStyle { prefab = UiWorld.Child(UiWorld.templates, "NpcIcon"), range = new Range_Data { mode = RangeMode.Round, radius = 50 } } };
        inst.mapIcon = gen;
        // The instance is started in the scene before the panel opens, and Lua onShow then creates
        // its entity by the same id, 9402.
        inst.OnSceneStart();

        var med = UiWorld.Open("MiniMap", MediatorType.Base, "Base", "function P:onShow() CS.game.lua.BridgeCallEntity.CreateNpcInstance(9402) end");
        Transform icon = null;
        // Instantiate names copies with a (Clone) suffix, so the icon is found by its template
        // name plus that suffix, and it must also be active.
        var shown = Engine.FramesUntil(() => med.active && (icon = med.FindChild("Map").Find("Icons/NpcIcon(Clone)")) && icon.gameObject.activeSelf);
        var at = shown ? ((RectTransform)icon).anchoredPosition : Vector2.zero;
        PanelManager.Close("MiniMap");
        Engine.FramesUntil(() => !med.active);
        EntityManager.Remove(inst.entity);
        EntityManager.Remove(player);
        Object.DestroyImmediate(npc);
        Object.DestroyImmediate(cam);
        Assert.True(shown);
        // (4, 2) world units from the player at 0.5 world units a map pixel.
        Assert.Equal(new Vector2(8, 4), at);
    }

    [Fact]
    public void World_map_click_orders_the_player_to_the_clicked_place_and_tells_the_panels_lua()
    {
        var (cam, player) = Scene(9403, new Vector3(10, 0, 10));
        var view = UiWorld.Prefab("Assets/Res/UI/WorldMap.prefab", "WorldMapView", typeof(mono.ui.PPanel));
        // The clicker is pointed at the controller and the goto component at the clicker by hand,
        // so a click flows from clicker to controller to goto.
        var map = UiWorld.Child(view, "Map", typeof(mono.ui.MapControl), typeof(mono.ui.WorldMap), typeof(mono.ui.MapClicker), typeof(mono.ui.MapClickGoto));
        map.GetComponent<mono.ui.MapControl>().sizeType = MapSize.Big;
        map.GetComponent<MapClicker_Dll>().controller = map.GetComponent<MapControl_Dll>();
        map.GetComponent<MapClickGoto_Dll>().clicker = map.GetComponent<MapClicker_Dll>();

        var med = UiWorld.Open("WorldMap", MediatorType.Base, "Base", "function P:onShow() local s = self s.med:AddListener('Map', function(n, v) s.clicked = n .. ' ' .. v.x .. ' ' .. v.z end) end");
        Assert.True(Engine.FramesUntil(() => med.active));
        var rect = (RectTransform)med.FindChild("Map");
        // The click lands 100 pixels right of and 60 above the map's screen position.
        var screen = (Vector2)rect.position + new Vector2(100, 60);
        ((IPointerClickHandler)rect.GetComponent<MapClicker_Dll>()).OnPointerClick(new PointerEventData(null) { position = screen, button = PointerEventData.InputButton.Left });
        // A goto click is expected to queue a HostTask_GoPosition; if none is queued, task is null
        // and the position check fails with null.
        var task = HostTaskManager.Peek() as HostTask_GoPosition;
        var clicked = med.controller.Get<string>("clicked");
        // The order is cleared before the panel closes, so the player is not left with a queued
        // move.
        HostTaskManager.ClearTask();
        PanelManager.Close("WorldMap");
        Engine.FramesUntil(() => !med.active);
        EntityManager.Remove(player);
        Object.DestroyImmediate(cam);
        // Map pixel (100, 60) at 0.5 world units a pixel.
        Assert.Equal(new Vector3(50, 0, 30), task?.position);
        // The Lua listener joins the event name with the clicked x and z, which is why the
        // expected string starts with Map.
        Assert.Equal("Map 50.0 30.0", clicked);
    }

    [Fact]
    public void Escort_route_on_the_minimap_drops_the_dots_the_cart_has_passed()
    {
        var (cam, player) = Scene(9404, new Vector3(10, 0, 10));
        // The cart, entity 9405, is placed 2.5 units along the straight route from (0, 0) to (10,
        // 0).
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.Create(9405) CS.game.lua.BridgeCallEntity.MoveTo(9405, CS.UnityEngine.Vector3(2.5, 0, 0))");
        var field = new GameObject("escort");
        var way = field.AddComponent<mono.scene.PathWayPoint>();
        way.type = pure.utils.tween.EasePathType.LINE;
        way.paths = new List<Vertex> { new Vertex { x = 0, z = 0 }, new Vertex { x = 10, z = 0 } };
        var escort = field.AddComponent<dl.server.BridgeFieldEscort>();
        escort.points = new game.mono.mono.PathWayPoint_Dll[] { way };
        escort.myCart = EntityManager.Find<IModelEntity>(9405);
        var view = UiWorld.Prefab("Assets/Res/UI/EscortMap.prefab", "EscortMapView", typeof(mono.ui.PPanel));
        var map = UiWorld.Child(view, "Map", typeof(mono.ui.MapControl)).GetComponent<mono.ui.MapControl>();
        map.tick = MapControl_Dll.TickMode.ByFrame;
        // Each dot is drawn as one quad of four vertices, which is why dot counts are checked as
        // vertex counts.
        var path = UiWorld.Child(map.gameObject, "Route", typeof(dl.UI.MapMoveEscortPath)).GetComponent<dl.UI.MapMoveEscortPath>();
        (path.control, path.sprite, path.dotSize) = (map, Sprite.Create(new Texture2D(4, 4, TextureFormat.ARGB32, false), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)), 1);

        var med = UiWorld.Open("EscortMap", MediatorType.Base, "Base", "");
        Mesh mesh = null;
        // Ten dots, one a world unit along the route; the cart at 2.5 has passed three.
        var drawn = Engine.FramesUntil(() => med.active && (mesh = med.FindChild("Map").Find("Route").GetComponent<dl.UI.MapMoveEscortPath>().canvasRenderer.mesh) != null && mesh.vertices.Length == 7 * 4);
        PanelManager.Close("EscortMap");
        Engine.FramesUntil(() => !med.active);
        EntityManager.Remove(escort.myCart);
        EntityManager.Remove(player);
        Object.DestroyImmediate(field);
        Object.DestroyImmediate(cam);
        Assert.True(drawn, mesh == null ? "no mesh" : mesh.vertices.Length.ToString());
        // The first dot left is the fourth, at map pixel (6, 0) from the route's middle, one pixel each side.
        Assert.Equal(new Vector3(55, 49, 0), mesh.vertices[0]);
    }

    // A map guide that always points at one place.
    class PlaceGuide : PathGuide
    {
        /// <summary>
        /// The fixed target handed back by every position query, whatever the guide type.
        /// </summary>
        readonly Vector3 _at;
        /// <summary>
        /// The id is the one later passed to PathGuideManager.RemoveGuide.
        /// </summary>
        public PlaceGuide(long id, Vector3 at) : base(id, -1) { _at = at; }
        public override bool TryGetPosition(GuideType type, out Vector3 position) { position = _at; return true; }
        /// <summary>
        /// Entering a scene needs no work, since the position never changes.
        /// </summary>
        public override void OnEnterScene() { }
    }

    [Fact]
    public void Minimap_guide_path_draws_the_route_found_to_the_map_target()
    {
        var (cam, player) = Scene(9406, new Vector3(10, 0, 10));
        ((ModelEntity)player).Attach(new game.ai.auxliliary.Aux_Host());
        var view = UiWorld.Prefab("Assets/Res/UI/GuideMap.prefab", "GuideMapView", typeof(mono.ui.PPanel));
        var map = UiWorld.Child(view, "Map", typeof(mono.ui.MapControl)).GetComponent<mono.ui.MapControl>();
        map.tick = MapControl_Dll.TickMode.ByFrame;
        UiWorld.Child(map.gameObject, "Guide", typeof(mono.ui.MapGuidePath)).GetComponent<mono.ui.MapGuidePath>().sprite = Sprite.Create(new Texture2D(4, 4, TextureFormat.ARGB32, false), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        // The target at (24, 0, 10) lies 14 units along +x from the player at (10, 0, 10), in line
        // with it.
        PathGuideManager.Add(new PlaceGuide(9407, new Vector3(24, 0, 10)));

        var med = UiWorld.Open("GuideMap", MediatorType.Base, "Base", "");
        Mesh mesh = null;
        var drawn = Engine.FramesUntil(() => med.active && (mesh = med.FindChild("Map").Find("Guide").GetComponent<mono.ui.MapGuidePath>().canvasRenderer.mesh) != null && mesh.vertices.Length > 0);
        // The guide is removed before the panel closes, so no other test finds it in the manager.
        PathGuideManager.RemoveGuide(9407);
        PanelManager.Close("GuideMap");
        Engine.FramesUntil(() => !med.active);
        EntityManager.Remove(player);
        Object.DestroyImmediate(cam);
        // One straight segment from the player to the target: one quad.
        Assert.True(drawn, mesh == null ? "no mesh" : mesh.vertices.Length.ToString());
        Assert.Equal(4, mesh.vertices.Length);
    }

    [Fact]
    public void World_map_click_on_a_place_hands_its_name_to_the_clicker_listeners()
    {
        var root = new GameObject("WorldMap", typeof(RectTransform));
        root.SetActive(false);
        var places = new MapUnitDll_Place[2];
        for (var i = 0; i < 2; i++)
            places[i] = new GameObject("Place_" + i, typeof(RectTransform)).AddComponent<mono.ui.MapUnit_Place>();
        // Place 1 is made non-interactive, so of the two clicks only Place_0's name should reach
        // the listener.
        places[1].interactive = false;
        var clicker = root.AddComponent<mono.ui.WorldMapClicker>();
        // The places are separate root objects, not children of the clicker, and are handed in
        // through the private field while the clicker is inactive.
        typeof(WorldMapClicker_Dll).GetField("_places", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(clicker, places);
        root.SetActive(true);
        var heard = new List<string>();
        // heard.Add receives each place name the clicker reports.
        clicker.AddListener(heard.Add);
        foreach (var p in places)
            p.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
        Object.DestroyImmediate(root);
        // The places are not under root, so each is destroyed on its own.
        foreach (var p in places) Object.DestroyImmediate(p.gameObject);
        Assert.Equal(new[] { "Place_0" }, heard);
    }

    [Fact]
    public void World_map_mask_seed_bit_32_shows_region_32_and_no_lower_region()
    {
        var root = new GameObject("WorldMask", typeof(RectTransform));
        root.SetActive(false);
        root.AddComponent<UnityEngine.UI.Image>();
        var mask = root.AddComponent<mono.ui.MultiBlurMask>();
        // 33 filters make index 32 valid, one region for each seed bit from 0 through 32.
        mask.filters = new ImageMeshFilter_Dll[33];
        for (var i = 0; i < 33; i++)
        {
            mask.filters[i] = new GameObject("Region_" + i, typeof(RectTransform)).AddComponent<mono.ui.ImageMeshFilter>();
            mask.filters[i].mesh = ScriptableObject.CreateInstance<mono.ui.ImageMesh>();
        }
        root.SetActive(true);
        // 1L keeps the shift in 64 bits; in C#, an int shifted by 32 wraps to bit 0, so this seed
        // tells region 32 apart from region 0.
        mask.seed = 1L << 32;
        // The private child list is read back after the seed is set, and its active flags give the
        // shown regions.
        var children = (GameObject[])typeof(MultiBlurMask_Dll).GetField("_children", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(mask);
        var shown = new List<int>();
        for (var i = 0; i < children.Length; i++)
            if (children[i].activeSelf) shown.Add(i);
        Object.DestroyImmediate(root);
        foreach (var f in mask.filters) Object.DestroyImmediate(f.gameObject);
        Assert.Equal(new[] { 32 }, shown);
    }
}
