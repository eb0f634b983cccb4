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
}
