using System;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.machine;
using game.manager;
using game.mono.data;
using pure.refactor.serialize;
using pure.stateMachine.machine;
using pure.utils.mathTools;
using Xunit;
using static TreeBytes;

[Collection("engine")]
public class MachineNodeTests
{
    // Controller "npc" with one machine whose only state "A" runs one action of type node with the given int field.
    internal static byte[] OneActionMachine(Type node, string field, int value)
    {
        return OneActionMachine(node, (field, (w, pool) => w.WriteInt(value)));
    }

    // Fields are (name, value writer); the writer gets the string table for string values.
    internal static byte[] OneActionMachine(Type node, params (string name, Action<ByteWriter, List<string>> write)[] fields)
    {
        var pool = new List<string> { "npc", "Any", "A" };
        var action = Act(node, f =>
        {
            foreach (var (name, write) in fields)
            {
                pool.Add(name);
                f.WriteInt(pool.Count - 1);
                f.WriteChild(Child(v => write(v, pool)));
            }
        });
        return Controller(pool, Machine(0, State(2, action)));
    }

    // Controller "npc" with one machine as the game sets up one-shot actions: an entry state "A" running acts,
    // then an empty default state "B", so they run once. pool: "npc", "Any", "A", "B", then the field names.
    internal static byte[] OnceMachine(List<string> pool, params ByteWriter[] acts)
    {
        return Controller(pool, Machine(1, State(2, acts), State(3)));
    }

    // An action node of type t with its fields (name index into the string table, then value) and child actions.
    internal static ByteWriter Act(Type t, Action<ByteWriter> fields, params ByteWriter[] kids) => Child(w =>
    {
        w.WriteInt(GUID.GetHashCode(t.FullName));
        w.WriteLong(7);
        w.WriteChild(Child(fields));
        w.WriteInt(kids.Length);
        foreach (var k in kids) w.WriteChild(k);
    });

    // A state named by its index into the string table, running acts.
    static ByteWriter State(int name, params ByteWriter[] acts) => Child(w =>
    {
        w.WriteInt(0); w.WriteInt(name); w.WriteInt(0); w.WriteInt(0); w.WriteInt(1); w.WriteByte(0);
        w.WriteInt(acts.Length);
        foreach (var a in acts) w.WriteChild(a);
    });

    // A machine of the given states, with no transitions; the first state is the entry.
    static ByteWriter Machine(int defaultState, params ByteWriter[] states) => Child(w =>
    {
        w.WriteLong(1);
        w.WriteChild(Child(a => { a.WriteInt(1); a.WriteInt(0); a.WriteInt(0); }));
        w.WriteInt(states.Length);
        foreach (var st in states) w.WriteChild(st);
        w.WriteInt(0);
        w.WriteInt(defaultState);
    });

    // The controller data: the string table, then controller "npc" holding the machine.
    static byte[] Controller(List<string> pool, ByteWriter machine)
    {
        var controller = Child(w => { w.WriteInt(0); w.WriteInt(0); w.WriteInt(1); w.WriteChild(machine); });
        return Child(w => { w.WriteChild(Child(p => { foreach (var x in pool) p.WriteString(x); })); w.WriteChild(controller); }).ToBuffer();
    }

    [Fact]
    public void Every_game_node_decodes_by_its_code_and_a_decoded_action_runs_on_an_entity_ticked_by_the_entity_manager()
    {
        World.Ready();
        foreach (var t in typeof(CpxAction).Assembly.GetTypes())
        {
            if (t.IsAbstract || t.ContainsGenericParameters || !typeof(CpxCore).IsAssignableFrom(t)) continue;
            var code = GUID.GetHashCode(t.FullName);
            Assert.Equal(t, ((object)CpxMachineFactory.GetAction(code) ?? CpxMachineFactory.GetCondition(code))?.GetType());
        }
        var cpx = CpxDecoder.DecodeSingle(OneActionMachine(typeof(AIAct_SetMode), "mode", (int)ActionMode.Run));
        var npc = new CharacterEntity { id = 9001 };
        npc.runtimeController.ChangeSource(cpx);
        EntityManager.Add(npc);
        npc.Initialize();
        EntityManager.Update(1);
        EntityManager.Remove(npc);
        World.Leave();
        Assert.Equal(ActionMode.Run, npc.mode);
    }

    [Fact]
    public void Repeat_without_a_limit_runs_a_child_that_finishes_at_once_once_per_update()
    {
        World.Ready();
        var pool = new List<string> { "npc", "Any", "A", "maxLoops", "mode" };
        var repeat = Act(typeof(pure.stateMachine.builtin.CpxAct_Repeat), f => { f.WriteInt(3); f.WriteChild(Child(v => v.WriteInt(0))); },
            Act(typeof(AIAct_SetMode), f => { f.WriteInt(4); f.WriteChild(Child(v => v.WriteInt((int)ActionMode.Run))); }));
        var cpx = CpxDecoder.DecodeSingle(Controller(pool, Machine(0, State(2, repeat))));
        var npc = new CharacterEntity { id = 9002 };
        npc.runtimeController.ChangeSource(cpx);
        EntityManager.Add(npc);
        npc.Initialize();
        EntityManager.Update(1);
        EntityManager.Update(2);
        EntityManager.Remove(npc);
        World.Leave();
        Assert.Equal(ActionMode.Run, npc.mode);
    }

    [Fact]
    public void Keep_manual_stays_running_and_puts_the_entity_back_to_manual_on_every_update()
    {
        World.Ready();
        var cpx = CpxDecoder.DecodeSingle(OnceMachine(new List<string> { "npc", "Any", "A", "B" }, Act(typeof(ClientAct_KeepManual), f => { })));
        var npc = new CharacterEntity { id = 9441 };
        npc.runtimeController.ChangeSource(cpx);
        EntityManager.Add(npc);
        npc.Initialize();
        EntityManager.Update(1);
        EntityManager.Update(2);
        npc.opMode = game.ai.client.OperateMode.Auto;
        EntityManager.Update(3);
        EntityManager.Remove(npc);
        World.Leave();
        Assert.Equal(game.ai.client.OperateMode.Manual, npc.opMode);
    }
}
