/*
 * Checks that a joystick drag reaches a followed host's movement. The host gets a runtime
 * controller built from two one-action machines, scene input is initialised for it, and it becomes
 * the camera's follow target. A pointer down at the origin, then a drag to (150, 0), is expected
 * to carry the host along +x from 1 past 3 while z stays at 1. Entity updates are driven by hand
 * with a rising clock, and cleanup runs before the assertions so a failure still leaves the shared
 * engine tidy.
 */
using System.Reflection;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.machine;
using game.manager;
using game.ui;
using pure.lua;
using pure.stateMachine.machine;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[Collection("engine")]
public class JoystickTests
{
    [Fact]
    public void Dragging_the_joystick_moves_the_followed_host_through_its_io_and_move_machines()
    {
        World.Ready();
        // Lua's require returns whatever sits in package.loaded, so seeding bridge_notify with
        // these no-op functions stubs the five listed notification calls.
        LuaManager.luaState.DoString("local nop = function() end\n" +
            "package.loaded.bridge_notify = {notify_operation = nop, notify_transform = nop, notify_animator = nop, notify_terrainlayer = nop, notify_missing = nop}");
        LuaManager.onPreReload?.Invoke();
        var cpx = CpxDecoder.DecodeSingle(MachineNodeTests.OneActionMachine(typeof(HostAct_IOMove)));
        cpx.machines = new[] { cpx.machines[0], CpxDecoder.DecodeSingle(MachineNodeTests.OneActionMachine(typeof(HostAct_MovePush))).machines[0] };
        var host = new CharacterEntity { id = 9401, navLayer = 0, speed = 4 };
        host.runtimeController.ChangeSource(cpx);
        host.MoveTo(new Vector3(1, 0, 1));
        EntityManager.Add(host);
        host.Initialize();
        host.Attach(new Aux_Physic());
        SceneIO.Init(host, SceneIOType.Default);
        SceneCenter.followTarget = host;

        var cam = World.Camera().gameObject;
        SceneCenter.camCtrl.viewMode = game.cam.CameraViewMode.BIRD;
        var ui = new GameObject("ui", typeof(RectTransform), typeof(Canvas));
        var pad = new GameObject("joystick", typeof(RectTransform));
        pad.SetActive(false);
        pad.transform.SetParent(ui.transform, false);
        var joystick = pad.AddComponent<mono.ui.FlexJoystick>();
        var control = new GameObject("control", typeof(RectTransform));
        control.transform.SetParent(pad.transform, false);
        ((RectTransform)control.transform).sizeDelta = new Vector2(200, 200);
        // The controller field is private, so it is set by reflection; if the field is renamed,
        // GetField returns null and SetValue throws.
        typeof(FlexJoystick_Dll).GetField("_controller", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(joystick, control);
        pad.SetActive(true);
        ((IPointerDownHandler)joystick).OnPointerDown(new PointerEventData(null) { position = Vector2.zero });
        ((IDragHandler)joystick).OnDrag(new PointerEventData(null) { position = new Vector2(150, 0) });

        var now = 10.0;
        // The clock starts at 10.0 and advances 0.1 per frame, so entity time moves in fixed steps
        // whatever the real frame rate.
        var moved = Engine.FramesUntil(() => { EntityManager.Update(now += 0.1); return host.position.x > 3; });
        SceneCenter.followTarget = null;
        EntityManager.Remove(host);
        LuaManager.onPreReload?.Invoke();
        Object.DestroyImmediate(ui);
        Object.DestroyImmediate(cam);
        Assert.True(moved, host.position.ToString());
        Assert.Equal(1, host.position.z, 2);
    }
}
