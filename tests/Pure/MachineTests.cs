/*
 * Hand-writes a state controller as nested byte blocks, decodes it with CpxDecoder and runs it on
 * a bare entity. The controller has one parameter, "speed" with default 2.5, and one machine with
 * states A and B. A has priority 5, uses state priority and has one transition to B; B has
 * priority 1 and no transitions. The tests check that the change from A to B happens only when
 * that transition is written as forced, and that unforced it is blocked.
 */
using System.Collections.Generic;
using pure.refactor.serialize;
using pure.stateMachine.core;
using pure.stateMachine.machine;
using Xunit;
using static TreeBytes;

public class MachineTests
{
    class Hero : ComplexEntity
    {
        public override void Initialize()
        {
        }
    }

    // Strings: 0 "hero", 1 "Any", 2 "A", 3 "B", 4 "speed".
    static ByteWriter State(int name, int priority, bool useStatePriority, ByteWriter[] transitions)
    {
        return Child(w =>
        {
            w.WriteInt(0);
            w.WriteInt(name);
            w.WriteInt(priority);
            w.WriteInt(transitions.Length);
            // Each transition block is nested inside its state's block, after the count of
            // transitions.
            foreach (var t in transitions) w.WriteChild(t);
            w.WriteInt(1);
            w.WriteByte((byte)(useStatePriority ? 1 : 0));
            w.WriteInt(0);
        });
    }

    static byte[] Controller(bool force)
    {
        // The order of these strings gives the indices that the State calls and the parameter
        // refer to.
        var strings = Child(w => { foreach (var s in new[] { "hero", "Any", "A", "B", "speed" }) w.WriteString(s); });
        var toB = Child(w =>
        {
            w.WriteInt((int)CpxTransition.CheckMode.Run);
            w.WriteInt(1);
            // Only this byte differs between the two cases: it sets whether the transition to B is
            // forced.
            w.WriteByte((byte)(force ? 1 : 0));
            w.WriteByte(0);
            w.WriteByte(0);
            w.WriteInt(0);
        });
        var machine = Child(w =>
        {
            w.WriteLong(1);
            w.WriteChild(Child(a => { a.WriteInt(1); a.WriteInt(0); a.WriteInt(0); }));
            w.WriteInt(2);
            // State A is written first, with the transition to B.
            w.WriteChild(State(2, 5, true, new[] { toB }));
            w.WriteChild(State(3, 1, false, new ByteWriter[0]));
            w.WriteInt(0);
            w.WriteInt(0);
        });
        var controller = Child(w =>
        {
            w.WriteInt(0);
            w.WriteInt(1);
            w.WriteInt(4);
            // This 2.5 is the default that the test reads back for "speed".
            w.WriteFloat(2.5f);
            w.WriteInt(1);
            w.WriteChild(machine);
        });
        return Child(w => { w.WriteChild(strings); w.WriteChild(controller); }).ToBuffer();
    }

    [Theory]
    [InlineData(true, "A>B")]
    [InlineData(false, "")]
    public void Decoded_controller_runs_on_entity_and_priority_blocks_unforced_transition(bool force, string moves)
    {
        var cpx = CpxDecoder.DecodeSingle(Controller(force));
        Assert.Equal("hero", cpx.id);
        // The parameter is looked up by the hash of its name as computed in this process.
        Assert.True(cpx.TryGet("speed".GetHashCode(), out var p) && p.defaultValue == 2.5f);
        var hero = new Hero();
        hero.runtimeController.ChangeSource(cpx);
        var seen = new List<string>();
        // Records each state change as "from>to", so the forced case gives "A>B" and the blocked
        // case gives an empty string.
        hero.AddListener(0, (from, to) => seen.Add(from + ">" + to));
        hero.Tick(1);
        hero.Tick(2);
        Assert.Equal(moves, string.Join(",", seen));
        Assert.Equal(force ? "B" : "A", hero.runtimeController.GetRunningStateAt(0).ToString());
        hero.Dispose();
    }
}
