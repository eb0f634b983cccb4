using System;
using System.Reflection;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.personality;
using game.ai.personality.actions;
using game.ai.personality.condition;
using game.ai.personality.message;
using game.ai.personality.task;
using game.manager;
using game.mono.data;
using pure.refactor.serialize;
using pure.utils.mathTools;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ThinkTests
{
    static ByteWriter Node(Type t, params ByteWriter[] children)
    {
        var w = new ByteWriter();
        w.WriteInt(GUID.GetHashCode(t.FullName));
        w.WriteChild(new ByteWriter());
        w.WriteInt(children.Length);
        foreach (var c in children) w.WriteChild(c);
        return w;
    }

    [Fact]
    public void Npc_hit_by_a_player_thinks_with_its_stored_tree_and_gets_a_flee_task()
    {
        World.Ready();
        var tree = Node(typeof(PersonalityRoot), Node(typeof(PersonalityComposition_Seq), Node(typeof(Personality_OnHit)), Node(typeof(Personality_Flee))));
        var bytes = new ByteWriter();
        bytes.WriteChild(new ByteWriter());
        bytes.WriteChild(tree);
        var data = new GameObject("think").AddComponent<mono.data.PersonalityData>();
        typeof(game.mono.ai.TreeData_Dll<PersonalityRoot>).GetField("_data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, bytes.ToBuffer());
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
