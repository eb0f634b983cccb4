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
    // The host as the game sets it up: a one-shot machine (AIAct_ClientHost) choosing the desktop input,
    // its io machine (HostAct_IOMove, clicks on NPCs target them) and its push mover, under a scene root,
    // followed by the scene camera. Lua's click notice is kept in `clicked`.
    static CharacterEntity Host(long id)
    {
        World.Ready();
        LuaManager.luaState.DoString("local nop = function() end\nclicked = nil\npackage.loaded.auto_fight_bridge = {}\n" +
            "package.loaded.bridge_notify = {notify_operation = nop, notify_transform = nop, notify_animator = nop, notify_terrainlayer = nop, notify_missing = nop,\n" +
            "  notify_clickentity = function(ids) clicked = ids[0] end}");
        LuaManager.onPreReload?.Invoke();
        new GameObject("place").AddComponent<mono.scene.PlaceRoot>();
        var init = MachineNodeTests.Act(typeof(AIAct_ClientHost), f => { f.WriteInt(4); f.WriteChild(Child(v => v.WriteInt((int)SceneIOType.Win))); });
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

    static void Leave(IModelEntity host)
    {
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
        // An NPC placed in the scene with its renderer machine, its placed object (with a collider) as its model.
        GameObject go = null;
        var npc = MonoTests.Spawn(0x7721, new Vector3(3, 0, 1), MoveTests.RendererMachine(), n =>
        {
            n.initData.interactive = true;
            go = n.gameObject;
            go.layer = 15;
            go.AddComponent<CapsuleCollider>();
        });
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.ChangeRenderer(0x7721, {{display = 16, prefab = CS.pure.utils.mathTools.HashCode(0, 0x7721)}})");
        var g = LuaManager.luaState.Global;
        var targeted = Click(npc.position, () => host.targets.Get(TargetType.Current) == npc && g.Get<long>("clicked") == npc.id);
        EntityManager.Remove(npc);
        Object.DestroyImmediate(go);
        Leave(host);
        Assert.True(targeted);
    }
}
