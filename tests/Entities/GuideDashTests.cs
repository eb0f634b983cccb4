using System;
using System.Collections.Generic;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.machine;
using game.manager;
using pure.refactor.serialize;
using pure.stateMachine.machine;
using Xunit;

[Collection("engine")]
public class GuideDashTests
{
    static (string, Action<ByteWriter, List<string>>) Text(string name, string value)
    {
        return (name, (w, pool) => { pool.Add(value); w.WriteInt(pool.Count - 1); });
    }

    [Fact]
    public void Path_dash_node_attaches_the_guide_dash_once_its_marker_prefabs_are_read()
    {
        UiWorld.Ready();
        World.Ready();
        UiWorld.Prefab("Assets/Res/Fx/DashMid.prefab", "DashMid");
        UiWorld.Prefab("Assets/Res/Fx/DashEnd.prefab", "DashEnd");
        var bytes = MachineNodeTests.OneActionMachine(typeof(AIAct_InitPathDash),
            Text("midePrefab", "Assets/Res/Fx/DashMid.prefab"), Text("endPrefab", "Assets/Res/Fx/DashEnd.prefab"),
            ("distance", (w, pool) => w.WriteFloat(2)));
        var npc = new CharacterEntity { id = 9008 };
        npc.runtimeController.ChangeSource(CpxDecoder.DecodeSingle(bytes));
        EntityManager.Add(npc);
        npc.Initialize();
        var t = 10.0;
        var attached = Engine.FramesUntil(() =>
        {
            EntityManager.Update(t += 0.1);
            return npc.GetAttach<Aux_GuideDash>() != null;
        });
        EntityManager.Remove(npc);
        World.Leave();
        Assert.True(attached);
    }
}
