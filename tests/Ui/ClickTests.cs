using System.Collections.Generic;
using game.ai.entity;
using game.ai.machine;
using game.manager;
using pure.lua;
using pure.stateMachine.machine;
using UnityEngine;
using Xunit;
using static TreeBytes;

[Collection("engine")]
public class ClickTests
{
    // The host as the game sets it up: a one-shot machine (AIAct_ClientHost) choosing its input (the desktop's unless told),
    // its io machine (HostAct_IOMove, clicks on NPCs target them) and its push mover, under a scene root,
    // followed by the scene camera. Lua's click notice is kept in `clicked`.
    static CharacterEntity Host(long id, SceneIOType io = SceneIOType.Win)
    {
        World.Ready();
        LuaManager.luaState.DoString("local nop = function() end\nclicked = nil\npackage.loaded.auto_fight_bridge = {}\n" +
            "package.loaded.bridge_notify = {notify_operation = nop, notify_transform = nop, notify_animator = nop, notify_terrainlayer = nop, notify_missing = nop,\n" +
            "  notify_clickentity = function(ids) clicked = ids[0] end}");
        LuaManager.onPreReload?.Invoke();
        new GameObject("place").AddComponent<mono.scene.PlaceRoot>();
        var init = MachineNodeTests.Act(typeof(AIAct_ClientHost), f => { f.WriteInt(4); f.WriteChild(Child(v => v.WriteInt((int)io))); });
        var cpx = CpxDecoder.DecodeSingle(MachineNodeTests.OnceMachine(new List<string> { "npc", "Any", "A", "B", "ioType" }, init));
        cpx.machines = new[] { cpx.machines[0],
            CpxDecoder.DecodeSingle(MachineNodeTests.OneActionMachine(typeof(HostAct_IOMove), "clickTargetType", (int)EntityType.Npc)).machines[0],
            CpxDecoder.DecodeSingle(MachineNodeTests.OneActionMachine(typeof(HostAct_MovePush))).machines[0] };
        var host = new CharacterEntity { id = id, navLayer = 0, speed = 4 };
        host.runtimeController.ChangeSource(cpx);
        host.MoveTo(new Vector3(1, 0, 1));
        EntityManager.Add(host);
        host.Initialize();
        SceneCenter.followTarget = host;
        World.Camera();
        SceneCenter.camCtrl.viewMode = game.cam.CameraViewMode.BIRD;
        return host;
    }

    // A left click at the screen point of `at`: pressed for one frame, then released; frames until done.
    static bool Click(Vector3 at, System.Func<bool> done)
    {
        UiWorld.Frames(() => false, 50);
        Input.mousePosition = SceneCenter.mainCamera.WorldToScreenPoint(at);
        Input.SetMouseButton(0, true);
        var frames = 0;
        UiWorld.Frames(() => frames++ == 1);
        Input.SetMouseButton(0, false);
        return UiWorld.Frames(done);
    }

    // Touches played one per engine frame, each at the screen point of its world point; then no touch.
    static void Touches(params (TouchPhase phase, Vector3 at)[] played)
    {
        UiWorld.Frames(() => false, 50);
        foreach (var t in played)
        {
            Input.touches = new[] { new Touch { phase = t.phase, position = SceneCenter.mainCamera.WorldToScreenPoint(t.at) } };
            var frames = 0;
            UiWorld.Frames(() => frames++ == 1);
        }
        Input.touches = new Touch[0];
    }

    // NPC objects placed by a test; Leave destroys them.
    static readonly List<GameObject> s_placed = new List<GameObject>();

    // An NPC placed in the scene with its renderer machine, its placed object (with a collider) as its model.
    static IModelEntity Npc(long id, Vector3 at)
    {
        var npc = MonoTests.Spawn(id, at, MoveTests.RendererMachine(), n =>
        {
            n.initData.interactive = true;
            n.gameObject.layer = 15;
            n.gameObject.AddComponent<CapsuleCollider>();
            s_placed.Add(n.gameObject);
        });
        LuaManager.luaState.DoString($"CS.game.lua.BridgeCallEntity.ChangeRenderer({id}, {{{{display = 16, prefab = CS.pure.utils.mathTools.HashCode(0, {id})}}}})");
        return npc;
    }

    static void Leave(IModelEntity host)
    {
        // Placed NPCs leave the scene's aoi too, or they would stand in later tests' way.
        s_placed.ForEach(o => o.GetComponent<mono.data.NpcInstance>().entity?.Dispose());
        s_placed.ForEach(Object.DestroyImmediate);
        s_placed.Clear();
        SceneCenter.followTarget = null;
        EntityManager.Remove(host);
        LuaManager.onPreReload?.Invoke();
        Object.DestroyImmediate(SceneCenter.camCtrl.transform.gameObject);
        Object.DestroyImmediate(SceneCenter.root.gameObject);
    }

    [Fact]
    public void Click_on_the_ground_sends_the_host_to_the_clicked_point()
    {
        var host = Host(9501);
        var at = new Vector3(4, 0, 3);
        // The push mover stops within 0.5 of its destination.
        var arrived = Click(at, () => Vector3.Distance(host.position, at) <= 0.5f);
        Leave(host);
        Assert.IsType<AuxIO_Win>(host.io);
        Assert.True(arrived, host.position.ToString());
    }

    [Fact]
    public void Click_on_an_npc_collider_makes_it_the_host_target_and_tells_lua()
    {
        var host = Host(9502);
        var npc = Npc(0x7721, new Vector3(3, 0, 1));
        var g = LuaManager.luaState.Global;
        var targeted = Click(npc.position, () => host.targets.Get(TargetType.Current) == npc && g.Get<long>("clicked") == npc.id);
        EntityManager.Remove(npc);
        Leave(host);
        Assert.True(targeted);
    }

    [Fact]
    public void Entity_under_the_mouse_is_picked_and_outlined_and_with_all_enemy_only_an_enemy()
    {
        var host = Host(9507);
        var ticker = new GameObject("ticker");
        ticker.SetActive(false);
        ticker.AddComponent<mono.scene.EntityTicker>().outline = new[] { new game.manager.Outline { type = EntityType.Npc, relation = Relation.Ally, color = Color.green } };
        ticker.SetActive(true);
        // NPCs placed in the scene, drawn by a SingleRenderer on their own object (with a collider).
        MeshRenderer shown = null;
        IModelEntity Placed(long id, Vector3 at, Relation relation)
        {
            GameObject go = null;
            var npc = MonoTests.Spawn(id, at, null, n =>
            {
                n.initData.interactive = true;
                n.npcData.relation = relation;
                (go = n.gameObject).layer = 15;
                go.AddComponent<CapsuleCollider>();
                (shown = go.AddComponent<MeshRenderer>()).material = new Material(Shader.Find("npc"));
            });
            npc.Attach(new SingleRenderer(go, null));
            go.SetActive(true);
            s_placed.Add(go);
            return npc;
        }
        var enemy = Placed(0x7724, new Vector3(1, 0, 4), Relation.Enemy);
        var ally = Placed(0x7723, new Vector3(3, 0, 1), Relation.Ally);
        bool Under(Vector3 at, IModelEntity e)
        {
            Input.mousePosition = SceneCenter.mainCamera.WorldToScreenPoint(at);
            return UiWorld.Frames(() => EntityManager.entityUnderMouse == e, 500);
        }
        var told = new List<IModelEntity>();
        System.Action<IModelEntity> listen = told.Add;
        EntityManager.AddListener(listen);
        var picked = Under(ally.position, ally);
        var outlined = shown.material.GetColor(pure.utils.material.ShaderProperty.MouseColor);
        var left = Under(new Vector3(5, 0, 5), null);
        EntityManager.RemoveListener(listen);
        var black = shown.material.GetColor(pure.utils.material.ShaderProperty.MouseColor);
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.SetDetectMode(1)");
        var allyPickedByAllEnemy = Under(ally.position, ally);
        var enemyPicked = Under(enemy.position, enemy);
        EntityManager.detectMode = DetectMode.Normal;
        EntityManager.Remove(ally);
        EntityManager.Remove(enemy);
        Object.DestroyImmediate(ticker);
        Leave(host);
        Assert.True(picked);
        Assert.Equal(Color.green, outlined);
        Assert.True(left);
        Assert.Equal(new[] { ally, null }, told);
        Assert.Equal(Color.black, black);
        Assert.False(allyPickedByAllEnemy);
        Assert.True(enemyPicked);
    }

    [Fact]
    public void W_held_moves_the_host_forward_as_the_camera_sees_it_and_stops_when_released()
    {
        var host = Host(9503);
        // The camera looks along +x.
        ((game.cam.CameraSetting_Dll)SceneCenter.camCtrl).data.backward = new Vector3(-10, 5, 0);
        UiWorld.Frames(() => false, 50);
        var start = host.position;
        Input.SetKey(KeyCode.W, true);
        var moved = UiWorld.Frames(() => Vector3.Distance(host.position, start) > 2);
        Input.SetKey(KeyCode.W, false);
        var released = host.position;
        UiWorld.Frames(() => false, 300);
        var stopped = host.position;
        UiWorld.Frames(() => false, 100);
        Leave(host);
        Assert.True(moved);
        Assert.True(released.x - start.x > 1.9f && Mathf.Abs(released.z - start.z) < 0.1f, released.ToString());
        Assert.True(Vector3.Distance(stopped, released) < 1.5f && stopped == host.position, stopped.ToString());
    }

    [Fact]
    public void Number_key_held_fires_its_slot_and_escape_aborts_an_aimed_skill()
    {
        var host = Host(9504);
        UiWorld.Frames(() => false, 50);
        Input.SetKey(KeyCode.Alpha3, true);
        var fired = UiWorld.Frames(() => host.operation.TryGet(OperationCode.Fire, out var op) && op.slot == 3);
        Input.SetKey(KeyCode.Alpha3, false);
        // A located skill on slot 2 is aimed; its callback gets the point it ends on.
        var cb = (XLua.LuaFunction)LuaManager.luaState.DoString("located = nil\nreturn function(info, pos) located = pos end")[0];
        new game.ai.client.Action_SkillLocate { id = host.id, skillId = 7, slot = 2, prefab = new pure.utils.mathTools.HashCode(0, 77), range = new Vector2(0, 5) }.Execute(cb);
        UiWorld.Frames(() => false, 50);
        Input.SetKey(KeyCode.Escape, true);
        UiWorld.Frames(() => false, 50);
        Input.SetKey(KeyCode.Escape, false);
        var g = LuaManager.luaState.Global;
        var ended = UiWorld.Frames(() => g.Get<object>("located") != null);
        Leave(host);
        Assert.True(fired);
        Assert.True(ended);
        Assert.Equal(Vector3.zero, g.Get<Vector3>("located"));
        Assert.True(host.attackCollection.aborting);
    }

    [Fact]
    public void Phone_tap_on_an_npc_tells_lua_and_a_drag_is_no_click()
    {
        var host = Host(9505, SceneIOType.Default);
        var npc = Npc(0x7722, new Vector3(3, 0, 1));
        var g = LuaManager.luaState.Global;
        // A drag that ends on the NPC while still moving.
        Touches((TouchPhase.Began, new Vector3(1, 0, 3)), (TouchPhase.Moved, new Vector3(2, 0, 2)), (TouchPhase.Ended, npc.position));
        var dragClicked = g.Get<object>("clicked");
        Touches((TouchPhase.Began, npc.position), (TouchPhase.Ended, npc.position));
        var tapped = g.Get<long>("clicked");
        EntityManager.Remove(npc);
        Leave(host);
        Assert.IsType<AuxIO_Phone>(host.io);
        Assert.Null(dragClicked);
        Assert.Equal(npc.id, tapped);
    }

    [Fact]
    public void Phone_scene_tap_on_the_ground_sends_the_host_to_the_tapped_point()
    {
        var host = Host(9506, SceneIOType.ClickScene);
        // The mouse was last left over an NPC; the tap on the ground moves it off.
        var npc = Npc(0x7725, new Vector3(3, 0, 1));
        UiWorld.Frames(() => false, 50);
        Input.mousePosition = SceneCenter.mainCamera.WorldToScreenPoint(npc.position);
        var at = new Vector3(4, 0, 3);
        Touches((TouchPhase.Began, at), (TouchPhase.Ended, at));
        var arrived = UiWorld.Frames(() => Vector3.Distance(host.position, at) <= 0.5f);
        var mode = host.runtimeController.GetParam().GetInt(AIMachineParameter.MOVE_MODE);
        var target = host.targets.Get(TargetType.Current);
        EntityManager.Remove(npc);
        Leave(host);
        Assert.IsType<AuxIO_PhoneSceneClick>(host.io);
        Assert.True(arrived, host.position.ToString());
        Assert.Equal(2, mode);
        Assert.Null(target);
    }

    [Fact]
    public void Phone_first_tap_on_an_npc_tells_lua()
    {
        var host = Host(9508, SceneIOType.Default);
        var npc = Npc(0x7726, new Vector3(3, 0, 1));
        var g = LuaManager.luaState.Global;
        // The very first touch of this finger: a tap with no earlier press.
        Touches((TouchPhase.Began, npc.position), (TouchPhase.Ended, npc.position));
        var tapped = g.Get<long>("clicked");
        EntityManager.Remove(npc);
        Leave(host);
        Assert.IsType<AuxIO_Phone>(host.io);
        Assert.Equal(npc.id, tapped);
    }
}
