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
        var none = new object[0];
        var data = new GameObject("think").AddComponent<mono.data.PersonalityData>();
        TreeBytes.Serialize(data, tb.Tree(tb.Node(typeof(PersonalityRoot), none, tb.Node(typeof(PersonalityComposition_Seq), none, tb.Node(typeof(Personality_OnHit), none), tb.Node(typeof(Personality_Flee), none)))));
        var npc = new CharacterEntity { id = 9004 };
        var player = new CharacterEntity { id = 9005 };
        foreach (var e in new[] { npc, player })
        {
            e.Attach(new Aux_Host());
            EntityManager.Add(e);
            e.Initialize();
        }
        npc.thinkCollection.Set(new[] { new SourceThink { mode = ThinkPhase.Idle, source = data } });
        MessageManager.AddEvent(new Message_Attack().Set(player, npc));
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
        var gone = new Message_Alarm { caller = null, receiver = npc };
        var alarm = new Message_Alarm { caller = caller, receiver = npc };
        MessageManager.AddEvent(gone);
        MessageManager.AddEvent(alarm);
        EntityManager.Update(2);
        NpcTask task = null;
        var error = Record.Exception(() => task = npc.thinkCollection.Think(ThinkPhase.ReceiveAlarm, 3));
        EntityManager.Remove(npc);
        EntityManager.Remove(caller);
        World.Leave();
        Assert.Null(error);
        Assert.Equal(ActionMode.Investigate, task.type);
        Assert.Equal(MessageEvent.Status.Accept, alarm.status);
    }
}
