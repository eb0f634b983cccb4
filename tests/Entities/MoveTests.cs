/*
 * Movement runner tests: a path runner walking a found nav path, an RVO goto runner measured
 * against its data speed, a rush that stops at the nearer of two bodies, and a push mover that
 * splits an overlap by collide level. RendererMachine builds the one-shot renderer setup machine
 * that these tests and ThinkTests pass to MonoTests.Spawn.
 */
using System;
using System.Collections.Generic;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.machine;
using game.ai.runner;
using game.manager;
using game.mono.data;
using pure.lua;
using pure.physic;
using pure.refactor.serialize;
using pure.ticker;
using pure.utils.mathTools;
using UnityEngine;
using Xunit;
using static TreeBytes;

[Collection("engine")]
public class MoveTests
{
    [Fact]
    public void Npc_walks_a_found_path_on_the_nav_scene_and_is_found_by_an_aoi_query_there()
    {
        World.Ready();
        var npc = new CharacterEntity { id = 9002, navLayer = 0 };
        npc.MoveTo(new Vector3(1, 0, 1));
        EntityManager.Add(npc);
        npc.Initialize();
        var dst = new Vector3(6, 0, 5);
        var found = npc.navScene.FindPath(new PathFindContext { source = npc.position, destiny = dst, radius = 0.5f }, out NavCppPath[] path);
        // FindPath returns flags, so success is tested by masking the Success bit rather than by
        // equality.
        Assert.NotEqual(0, (int)(found & PathFoundResult.Success));
        var runner = PathRunner_Normal.Get();
        runner.Set(npc, new FixSpeedSource(10), path);
        runner.Enter();
        // At speed 10 the path from (1, 0, 1) to (6, 0, 5) is about 6.4 long. That needs well
        // under 1 s of 0.1 steps, and the 5 s cap only stops a runner that never finishes.
        for (var t = 0.0; !runner.Done && t < 5; t += 0.1)
        {
            runner.Tick(t);
        }
        // The update moves the entity into the aoi at its new place. The rect at (5, 4), 2 wide,
        // covers (6, 5).
        EntityManager.Update(1);
        var seen = new List<CharacterEntity>();
        SceneCenter.aoi.GetObjectInArea(new Rect(5, 4, 2, 2), seen);
        EntityManager.Remove(npc);
        World.Leave();
        Assert.True(runner.Done);
        Assert.Equal(dst, npc.position);
        Assert.Contains(npc, seen);
    }

    [Fact]
    public void Npc_from_scene_data_walks_to_its_target_with_the_rvo_runner_at_its_data_speed()
    {
        var npc = MonoTests.Spawn(0x7711, new Vector3(1, 0, 2), RendererMachine(), n =>
        {
            n.initData.mode = ActionMode.Idle;
            // Idle is both the starting mode and the only speed entry, so the runner should move
            // at 3 units per second.
            n.physicData.speedData = new[] { new SpeedData(ActionMode.Idle, 3) };
        });
        // Display 16 (DisplayInstance): the "main" child borrows the placed instance as its model.
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.ChangeRenderer(0x7711, {{display = 16, prefab = CS.pure.utils.mathTools.HashCode(0, 0x7711)}})");
        var runner = GotoPositionRunner_RVO.Get();
        runner.Set(npc, new Vector3(6, 0, 2));
        runner.Enter();
        // Timing starts at the first ticked frame, not when the runner is set, so setup time is
        // left out of the measured speed.
        var start = -1.0;
        var done = UiWorld.Frames(() =>
        {
            var now = GameTicker.GetTime().time;
            if (start < 0) start = now;
            runner.Tick(now);
            return runner.Done;
        });
        // The entity covers about 5 units (x 1 to 6), and this divides by elapsed game time. At
        // speed 3 that takes about 1.67 s, and the assert allows 2.7 to 3.1.
        var speed = (npc.position.x - 1) / (GameTicker.GetTime().time - start);
        runner.Exit();
        EntityManager.Remove(npc);
        Assert.True(done);
        Assert.InRange(npc.position.x, 5.8f, 6.2f);
        Assert.InRange(speed, 2.7, 3.1);
    }

    // The game's renderer setup: an entry state with AIAct_InitRenderer (Complex) holding AIAct_InitChildRenderer "main"
    // (Collider), then an empty default state, so the init state runs once.
    internal static byte[] RendererMachine()
    {
        // Field names start at index 4: "type" 4, "name" 5, "main" 6, "setting" 7.
        var pool = new List<string> { "npc", "Any", "A", "B", "type", "name", "main", "setting" };
        var child = MachineNodeTests.Act(typeof(AIAct_InitChildRenderer), f =>
        {
            // Field 5 ("name") gets the string index 6, "main"; field 7 ("setting") gets Collider.
            f.WriteInt(5); f.WriteChild(Child(v => v.WriteInt(6)));
            f.WriteInt(7); f.WriteChild(Child(v => v.WriteInt((int)ChildRendererSetting.Collider)));
        });
        // The outer renderer action sets field 4 ("type") to Complex and holds the child renderer
        // action as its one child.
        return MachineNodeTests.OnceMachine(pool, MachineNodeTests.Act(typeof(AIAct_InitRenderer), f => { f.WriteInt(4); f.WriteChild(Child(v => v.WriteInt((int)RendererType.Complex))); }, child));
    }

    [Fact]
    public void Dash_stops_at_the_nearer_of_two_entities_in_its_way()
    {
        var dasher = MonoTests.Spawn(0x7761, new Vector3(1, 0, 1), null);
        var near = MonoTests.Spawn(0x7762, new Vector3(3, 0, 1), null);
        var far = MonoTests.Spawn(0x7763, new Vector3(4, 0, 1), null);
        // Radii are set after spawning so the collision math uses 0.5 for all three bodies.
        dasher.radius = near.radius = far.radius = 0.5f;
        // One tick of 0.1 s at 20 units/s sweeps from x 1 to x 3; both entities lie on that step.
        var runner = new RushRunner().SetEntity(dasher).SetPosition(new Vector3(1, 0, 1), new Vector3(11, 0, 1))
            .SetTime(0.5f, default).SetCollide(RushRunner.Mode.UseCollide).SetBuff(-1)
            .SetPotentialTargets(new List<IModelEntity> { near, far });
        runner.Enter(0);
        // Only one tick is run, so the stop must come from the collision found on this single
        // sweep.
        runner.Tick(0.1, pure.utils.timeScale.TimeScale.one);
        var x = dasher.position.x;
        var done = runner.isDone;
        runner.Exit();
        EntityManager.Remove(dasher);
        EntityManager.Remove(near);
        EntityManager.Remove(far);
        Assert.True(done);
        // The dasher stops where its padded radius meets the nearer entity (x 3 - 1.25), not in it.
        Assert.InRange(x, 1.7f, 1.8f);
    }

    [Fact]
    public void Push_mover_of_the_higher_collide_level_shoves_an_overlapping_character_further_than_it_gives_way()
    {
        World.Ready();
        // Both bodies share collide level 10, speed 1, radius 0.5 and z 12, so only their x
        // differs. Collide status is set after Initialize.
        CharacterEntity Body(long id, float x)
        {
            var e = new CharacterEntity { id = id, navLayer = 0, speed = 1 };
            e.Attach(new Aux_Host());
            e.Attach(new Aux_Physic { collideLevel = 10 });
            e.MoveTo(new Vector3(x, 0, 12));
            EntityManager.Add(e);
            e.Initialize();
            e.radius = 0.5f;
            e.physicStatus = (PhysicStatus)PhysicMode.UseCollide;
            return e;
        }
        // Centres 0.5 apart with radii of 0.5 each overlap by 0.5 before the mover steps.
        var mover = Body(9448, 12);
        var other = Body(9449, 12.5f);
        // The update adds both bodies to the scene before the runner looks for overlaps.
        EntityManager.Update(1);
        var runner = new PushMoveRunner().SetEntity(mover, 1).SetUpdateOrient(false)
            .SetGetDestinyCallBack((IModelEntity e, out Vector3 dst) => { dst = new Vector3(20, 0, 12); return true; });
        runner.Enter();
        // Two updates 0.01 s apart give a single step of 0.01 at speed 1.
        runner.Update(1);
        runner.Update(1.01);
        runner.Exit();
        var gaveWay = 12 - mover.position.x;
        var shoved = other.position.x - 12.5f;
        // Each body is disposed as well as removed so it leaves the aoi for later tests.
        foreach (var e in new[] { mover, other }) { EntityManager.Remove(e); e.Dispose(); }
        // The step of 0.01 leaves an overlap of 0.51 with the other (level 10, counted as 5 against the mover's 10):
        // the other takes 10/15 of it and the mover 5/15, less its step.
        Assert.Equal(0.34, shoved, 3);
        Assert.Equal(0.16, gaveWay, 3);
    }
}
