using System;
using game.ai.entity;
using game.ai.machine;
using game.manager;
using game.mono.data;
using pure.refactor.serialize;
using pure.stateMachine.machine;
using pure.utils.mathTools;
using Xunit;

[Collection("engine")]
public class MachineNodeTests
{
    static ByteWriter Child(Action<ByteWriter> fill)
    {
        var w = new ByteWriter();
        fill(w);
        return w;
    }

    // Controller "npc" with one machine whose only state "A" runs one action of type node with int field "mode".
    internal static byte[] OneActionMachine(Type node, string field, int value)
    {
        var strings = Child(w => { foreach (var s in new[] { "npc", "Any", "A", field }) w.WriteString(s); });
        var action = Child(w =>
        {
            w.WriteInt(GUID.GetHashCode(node.FullName));
            w.WriteLong(7);
            w.WriteChild(Child(f => { f.WriteInt(3); f.WriteChild(Child(v => v.WriteInt(value))); }));
            w.WriteInt(0);
        });
        var state = Child(w =>
        {
            w.WriteInt(0); w.WriteInt(2); w.WriteInt(0); w.WriteInt(0);
            w.WriteInt(1); w.WriteByte(0); w.WriteInt(1); w.WriteChild(action);
        });
        var machine = Child(w =>
        {
            w.WriteLong(1);
            w.WriteChild(Child(a => { a.WriteInt(1); a.WriteInt(0); a.WriteInt(0); }));
            w.WriteInt(1);
            w.WriteChild(state);
            w.WriteInt(0);
            w.WriteInt(0);
        });
        var controller = Child(w => { w.WriteInt(0); w.WriteInt(0); w.WriteInt(1); w.WriteChild(machine); });
        return Child(w => { w.WriteChild(strings); w.WriteChild(controller); }).ToBuffer();
    }

    [Fact]
    public void Decoded_game_action_runs_on_an_entity_ticked_by_the_entity_manager()
    {
        World.Ready();
        var cpx = CpxDecoder.DecodeSingle(OneActionMachine(typeof(AIAct_SetMode), "mode", (int)ActionMode.Run));
        var npc = new CharacterEntity { id = 9001 };
        npc.runtimeController.ChangeSource(cpx);
        EntityManager.Add(npc);
        npc.Initialize();
        EntityManager.Update(1);
        EntityManager.Remove(npc);
        Assert.Equal(ActionMode.Run, npc.mode);
    }
}
