/*
 * Personality tests build think trees with TreeBytes into PersonalityData components and hand them
 * to an npc's thinkCollection for one phase. They post Message_Attack or Message_Alarm through
 * MessageManager and let EntityManager.Update deliver it, then call Think for that phase and check
 * the resulting task. One test also has an AIAct_ReceiveMessage machine play a SceneActData reply
 * before the task. Investigating sets up a scene-data npc that runs AIAct_Investage on the task
 * its alarm think produced.
 */
using System;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.personality;
using game.ai.personality.actions;
using game.ai.personality.condition;
using game.ai.personality.message;
using game.ai.personality.task;
using game.manager;
using game.mono.data;
using game.mono.range;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ThinkTests
{
    [Fact]
    public void Npc_hit_by_a_player_thinks_with_its_stored_tree_and_gets_a_flee_task()
    {
        World.Ready();
        var tb = new TreeBytes();
        // Shared empty field list for nodes that take no fields.
        var none = new object[0];
        var data = new GameObject("think").AddComponent<mono.data.PersonalityData>();
        // Root, then a sequence of OnHit then Flee: Flee is reached only when the npc has been
        // hit.
        TreeBytes.Serialize(data, tb.Tree(tb.Node(typeof(PersonalityRoot), none, tb.Node(typeof(PersonalityComposition_Seq), none, tb.Node(typeof(Personality_OnHit), none), tb.Node(typeof(Personality_Flee), none)))));
        var npc = new CharacterEntity { id = 9004 };
        var player = new CharacterEntity { id = 9005 };
        foreach (var e in new[] { npc, player })
        {
            e.Attach(new Aux_Host());
            EntityManager.Add(e);
            e.Initialize();
        }
        // The tree is registered only for the Idle phase, so Think must be asked for Idle.
        npc.thinkCollection.Set(new[] { new SourceThink { mode = ThinkPhase.Idle, source = data } });
        MessageManager.AddEvent(new Message_Attack().Set(player, npc));
        // Update at time 2 delivers the attack before Think runs at time 3.
        EntityManager.Update(2);
        var task = npc.thinkCollection.Think(ThinkPhase.Idle, 3);
        EntityManager.Remove(npc);
        EntityManager.Remove(player);
        World.Leave();
        Assert.Equal(ActionMode.Flee, task.type);
    }

    [Fact]
    public void Npc_alarmed_by_two_callers_one_of_them_gone_investigates_the_other()
    {
        World.Ready();
        var tb = new TreeBytes();
        var none = new object[0];
        var data = new GameObject("alarm").AddComponent<mono.data.PersonalityData>();
        TreeBytes.Serialize(data, tb.Tree(tb.Node(typeof(PersonalityRoot), none, tb.Node(typeof(game.ai.personality.each.Personality_IterAlarmMessage), none, tb.Node(typeof(Personality_Investigate), none)))));
        var npc = new CharacterEntity { id = 9006 };
        var caller = new CharacterEntity { id = 9007 };
        foreach (var e in new[] { npc, caller })
        {
            e.Attach(new Aux_Host());
            EntityManager.Add(e);
            e.Initialize();
        }
        npc.thinkCollection.Set(new[] { new SourceThink { mode = ThinkPhase.ReceiveAlarm, source = data } });
        // An alarm whose caller is gone goes in first, so the iterating node meets it before the
        // live one.
        var gone = new Message_Alarm { caller = null, receiver = npc };
        var alarm = new Message_Alarm { caller = caller, receiver = npc };
        MessageManager.AddEvent(gone);
        MessageManager.AddEvent(alarm);
        EntityManager.Update(2);
        NpcTask task = null;
        // Any throw is captured so cleanup runs before the asserts.
        var error = Record.Exception(() => task = npc.thinkCollection.Think(ThinkPhase.ReceiveAlarm, 3));
        EntityManager.Remove(npc);
        EntityManager.Remove(caller);
        World.Leave();
        Assert.Null(error);
        Assert.Equal(ActionMode.Investigate, task.type);
        // The live alarm must be marked accepted, showing that the gone caller's alarm was passed
        // over rather than chosen.
        Assert.Equal(MessageEvent.Status.Accept, alarm.status);
    }

    [Fact]
    public void Npc_receiving_a_hit_plays_its_accept_reply_and_then_runs_the_decided_flee_task()
    {
        World.Ready();
        var tb = new TreeBytes();
        var none = new object[0];
        var data = new GameObject("think").AddComponent<mono.data.PersonalityData>();
        TreeBytes.Serialize(data, tb.Tree(tb.Node(typeof(PersonalityRoot), none, tb.Node(typeof(PersonalityComposition_Seq), none, tb.Node(typeof(Personality_OnHit), none), tb.Node(typeof(Personality_Flee), none)))));
        var reply = data.gameObject.AddComponent<mono.data.SceneActData>();
        // The reply tree sets nav layer 5. Asserting navLayer == 5 later proves the reply was
        // played.
        TreeBytes.Serialize(reply, tb.Tree(tb.Node(typeof(game.ai.scenetree.SceneActRoot), none, tb.Node(typeof(game.ai.scenetree.SceneAct_SetNavLayer), new object[] { "layer", 5 }))));
        var npc = new CharacterEntity { id = 9442 };
        var player = new CharacterEntity { id = 9443 };
        foreach (var e in new[] { npc, player })
        {
            e.Attach(new Aux_Host());
            EntityManager.Add(e);
            e.Initialize();
        }
        npc.thinkCollection.Set(new[] { new SourceThink { mode = ThinkPhase.Idle, source = data } });
        // The reply is bound to AttackIdle on the Accept phase, which AIAct_ReceiveMessage below
        // names.
        npc.actionCollection.Change(ActionType.AttackIdle, ActionPhase.Accept, reply);
        MessageManager.AddEvent(new Message_Attack().Set(player, npc));
        EntityManager.Update(2);
        var receive = MachineNodeTests.Act(typeof(game.ai.machine.AIAct_ReceiveMessage), f =>
        {
            // Field 4 ("think") selects the Idle think and field 5 ("action") selects the
            // AttackIdle reply.
            f.WriteInt(4); f.WriteChild(TreeBytes.Child(v => v.WriteInt((int)ThinkPhase.Idle)));
            f.WriteInt(5); f.WriteChild(TreeBytes.Child(v => v.WriteInt((int)ActionType.AttackIdle)));
        });
        var pool = new System.Collections.Generic.List<string> { "npc", "Any", "A", "B", "think", "action" };
        npc.runtimeController.ChangeSource(pure.stateMachine.machine.CpxDecoder.DecodeSingle(MachineNodeTests.OnceMachine(pool, receive)));
        // The reply tree's preloader ticks on the main thread.
        for (var now = 3; now < 6; now++) { EntityManager.mainThread.Execute(now); EntityManager.Update(now); }
        EntityManager.Remove(npc);
        EntityManager.Remove(player);
        UnityEngine.Object.DestroyImmediate(data.gameObject);
        World.Leave();
        // Layer 5 shows the reply ran, and mode Flee shows the decided task ran after it.
        Assert.Equal(5, npc.navLayer);
        Assert.Equal(ActionMode.Flee, npc.mode);
    }

    // A caller standing at the given point, and an NPC made from scene data at (1, 0, 1) with an Investigate range and
    // the given sight, handed the investigate task its think makes from the caller's alarm at (6, 0, 1), then running
    // AIAct_Investage.
    static (IModelEntity npc, CharacterEntity caller) Investigating(long id, Vector3 callerAt, SightData sight)
    {
        World.Ready();
        var caller = new CharacterEntity { id = id + 1 };
        caller.Attach(new Aux_Host());
        EntityManager.Add(caller);
        caller.Initialize();
        // The caller is placed after Initialize, at the point each test picks.
        caller.MoveTo(callerAt);
        var npc = MonoTests.Spawn(id, new Vector3(1, 0, 1), MoveTests.RendererMachine(), n =>
        {
            // The Investigate range of 10 reaches the alarm location (6, 0, 1) from the npc at (1,
            // 0, 1), 5 away.
            n.rangeSetting = new[] { new Range_Npc { usage = NpcRangeUsage.Investigate, radius = 10 } };
            n.initData.mode = ActionMode.Idle;
            n.sight = sight;
            // Speed is given only for Investigate, the mode the task walks in.
            n.physicData.speedData = new[] { new SpeedData(ActionMode.Investigate, 3) };
        });
        // The interpolated string doubles its braces, so Lua receives a table holding one table,
        // as in MoveTests.
        pure.lua.LuaManager.luaState.DoString($"CS.game.lua.BridgeCallEntity.ChangeRenderer({id}, {{{{display = 16, prefab = CS.pure.utils.mathTools.HashCode(0, {id})}}}})");
        var tb = new TreeBytes();
        var data = new GameObject("alarm").AddComponent<mono.data.PersonalityData>();
        TreeBytes.Serialize(data, tb.Tree(tb.Node(typeof(PersonalityRoot), new object[0], tb.Node(typeof(game.ai.personality.each.Personality_IterAlarmMessage), new object[0], tb.Node(typeof(Personality_Investigate), new object[0])))));
        npc.thinkCollection.Set(new[] { new SourceThink { mode = ThinkPhase.ReceiveAlarm, source = data } });
        MessageManager.AddEvent(new Message_Alarm { caller = caller, receiver = npc, location = new Vector3(6, 0, 1) });
        EntityManager.Update(2);
        // The task is executed directly on the npc, so AIAct_Investage finds it already set.
        npc.thinkCollection.Think(ThinkPhase.ReceiveAlarm, 3).Execute(npc);
        var investigate = MachineNodeTests.Act(typeof(game.ai.machine.AIAct_Investage), f => { });
        var pool = new System.Collections.Generic.List<string> { "npc", "Any", "A", "B" };
        npc.runtimeController.ChangeSource(pure.stateMachine.machine.CpxDecoder.DecodeSingle(MachineNodeTests.OnceMachine(pool, investigate)));
        UnityEngine.Object.DestroyImmediate(data.gameObject);
        return (npc, caller);
    }

    // Disposed, not only removed, so they leave the scene's aoi for later tests.
    static void Leave(params IModelEntity[] entities)
    {
        foreach (var e in entities)
        {
            EntityManager.Remove(e);
            e.Dispose();
        }
    }

    [Fact]
    public void Investigating_npc_walks_to_the_alarm_location()
    {
        // The caller at (30, 0, 30) and the default sight keep the caller unseen, so the npc only
        // walks toward x 6. Passing x 4 within 3000 frames shows it moved.
        var (npc, caller) = Investigating(9444, new Vector3(30, 0, 30), default);
        var walked = UiWorld.Frames(() => npc.position.x > 4, 3000);
        Leave(npc, caller);
        Assert.True(walked, npc.position.ToString());
    }

    [Fact]
    public void Investigating_npc_that_sees_the_wanted_caller_switches_to_attack()
    {
        // The caller stands 1 away, inside the round sight of radius 3, so one update should
        // switch the npc to Attack.
        var (npc, caller) = Investigating(9446, new Vector3(2, 0, 1), new SightData(SightShape.Round, 3));
        EntityManager.Update(4);
        var mode = npc.mode;
        Leave(npc, caller);
        Assert.Equal(ActionMode.Attack, mode);
    }
}
