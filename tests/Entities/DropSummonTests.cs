/*
 * Two engine tests drive entity creation through the Lua bridge. The first sends drop data for a
 * registered prefab and waits frames until an entity with that id holds Aux_Drop data. The second
 * creates a host, summons an npc from a prefab carrying a one-action machine, and checks that the
 * machine ran and that the npc follows the host. Both tests remove their entities before
 * asserting.
 */
using game.ai.entity;
using game.manager;
using game.mono.data;
using pure.lua;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class DropSummonTests
{
    [Fact]
    public void Lua_drop_data_loads_its_prefab_and_lands_a_drop_entity_at_its_destination()
    {
        World.Ready();
        UiWorld.Ready();
        // Zero flight time on the prefab's DropData lets the test expect the exact destination (4,
        // 0, 5) rather than a point part way along the flight.
        UiWorld.Prefab("Assets/Res/Drop/Coin.prefab", "coin", typeof(mono.data.DropData)).GetComponent<mono.data.DropData>().flyDuration = 0;
        LuaManager.luaState.DoString(
            "CS.game.lua.BridgeCallEntity.CreateDrops({id = 9101, dropper = 0, color = '#ffffff', text = '', prefab = 'Assets/Res/Drop/Coin.prefab'," +
            " src = CS.UnityEngine.Vector3(1, 0, 1), dst = CS.UnityEngine.Vector3(4, 0, 5), begtime = -1, duetime = 30, dropType = 0, variant = 0," +
            " overdue = function() return false end, canPick = function() return true end, isPicked = function() return false end})");
        LuaEntity drop = null;
        // Frames runs UI frames until the predicate holds and reports whether it did. The closure
        // keeps the last lookup in drop, so cleanup can reach the entity even when it never got
        // Aux_Drop data.
        var landed = UiWorld.Frames(() => (drop = EntityManager.Find<LuaEntity>(9101)) != null && drop.data is Aux_Drop);
        // Removal comes before the asserts so that a failure still leaves id 9101 free for later
        // tests in the shared collection.
        if (drop != null) EntityManager.Remove(drop);
        Assert.True(landed);
        Assert.Equal(new Vector3(4, 0, 5), drop.position);
    }

    [Fact]
    public void Lua_summon_on_a_host_spawns_an_npc_that_follows_it_and_runs_the_prefab_machine()
    {
        World.Ready();
        UiWorld.Ready();
        var prefab = UiWorld.Prefab("Assets/Res/Npc/Imp.prefab", "imp", typeof(mono.data.NpcInstance), typeof(mono.data.NpcData), typeof(mono.data.PhysicData));
        prefab.transform.SetParent(null, false); // a prefab asset's own active parts answer GetComponentInChildren
        var machine = prefab.AddComponent<mono.ai.MachineData>();
        // The machine's only action sets mode to Run, so seeing ActionMode.Run on the npc proves
        // that the prefab's own machine was read and ticked.
        machine.data = MachineNodeTests.OneActionMachine(typeof(game.ai.machine.AIAct_SetMode), "mode", (int)ActionMode.Run);
        prefab.GetComponent<mono.data.NpcInstance>().machineData = machine;
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.Create(9102)\n" +
            "CS.game.lua.BridgeCallEntity.CreateSummon(9102, {id = 9103, prefab = 'Assets/Res/Npc/Imp.prefab', duetime = 0})");
        var host = EntityManager.Find<LuaEntity>(9102);
        IModelEntity npc = null;
        var ran = UiWorld.Frames(() => (npc = EntityManager.Find<IModelEntity>(9103)) != null && npc.mode == ActionMode.Run);
        // The follow slot is read only when the machine ran, because npc may still be null when
        // the frames run out.
        var follows = ran ? npc.targets.GetSlot(TargetType.Follow).entity : null;
        if (npc != null) EntityManager.Remove(npc);
        EntityManager.Remove(host);
        // The prefab was changed in place (reparented, given a MachineData), so it is destroyed
        // rather than left for other tests.
        Object.DestroyImmediate(prefab);
        Assert.True(ran);
        Assert.Same(host, follows);
    }
}
