using System.Collections.Generic;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.runner;
using game.manager;
using pure.physic;
using UnityEngine;
using Xunit;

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
        Assert.NotEqual(0, (int)(found & PathFoundResult.Success));
        var runner = PathRunner_Normal.Get();
        runner.Set(npc, new FixSpeedSource(10), path);
        runner.Enter();
        for (var t = 0.0; !runner.Done && t < 5; t += 0.1)
        {
            runner.Tick(t);
        }
        EntityManager.Update(1);
        var seen = new List<CharacterEntity>();
        SceneCenter.aoi.GetObjectInArea(new Rect(5, 4, 2, 2), seen);
        EntityManager.Remove(npc);
        World.Leave();
        Assert.True(runner.Done);
        Assert.Equal(dst, npc.position);
        Assert.Contains(npc, seen);
    }
}
