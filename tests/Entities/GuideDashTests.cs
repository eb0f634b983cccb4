/*
 * Tests for the guide dash. One test checks that an AIAct_InitPathDash node, given its marker
 * prefab paths and a spacing, attaches an Aux_GuideDash to the entity. The other attaches an
 * Aux_GuideDash directly, aimed at a fixed PlaceGuide point, and counts active marker clones by
 * name before and after the entity walks away.
 */
using System;
using System.Collections.Generic;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.machine;
using game.manager;
using game.mono.range;
using pure.lua;
using pure.refactor.serialize;
using pure.stateMachine.machine;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class GuideDashTests
{
    /// <summary>
    /// String fields are stored as indices into the string table: the value is appended to the pool
    /// and its index, pool.Count - 1, is written as the field value.
    /// </summary>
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
        // Each frame advances the tick time by 0.1 from 10. FramesUntil reports whether the attach
        // appeared before it gave up.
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

    // A guide that always points at one place.
    class PlaceGuide : PathGuide
    {
        readonly Vector3 _at;
        /// <summary>
        /// The guide always reports the same point and always succeeds, so the dash has a fixed
        /// target.
        /// </summary>
        public PlaceGuide(long id, Vector3 at) : base(id, -1) { _at = at; }
        public override bool TryGetPosition(GuideType type, out Vector3 position) { position = _at; return true; }
        public override void OnEnterScene() { }
    }

    /// <summary>
    /// Counts active transforms with exactly this name. Instantiated markers carry Unity's
    /// "(Clone)" suffix, so the templates named DashMid and DashEnd are never counted.
    /// </summary>
    static int Shown(string name)
    {
        return Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == name && t.gameObject.activeInHierarchy).Length;
    }

    [Fact]
    public void Guide_dash_with_only_its_end_marker_up_searches_again_once_the_entity_walks_off()
    {
        World.Ready();
        var mid = new GameObject("DashMid");
        var end = new GameObject("DashEnd");
        mid.SetActive(false);
        end.SetActive(false);
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.Create(9009)");
        var npc = EntityManager.Find<LuaEntity>(9009);
        npc.Attach(new Aux_Host());
        npc.MoveTo(new Vector3(10, 0, 10));
        PathGuideManager.Add(new PlaceGuide(9010, new Vector3(13, 0, 10)));
        // Markers every 2, a new search at most every 0.5 s once the entity is 5 from where they were drawn.
        npc.Attach(new Aux_GuideDash(mid, end, 2, 0.5f, 5, 30));
        var t = 10.0;
        // A path of 3 is shorter than two spacings: only the end marker goes up.
        var first = Engine.FramesUntil(() => { EntityManager.Update(t += 0.1); return Shown("DashEnd(Clone)") == 1; });
        var mids = Shown("DashMid(Clone)");
        // Moving from x 10 to x 30 puts the entity 20 from where the markers were drawn, past the
        // 5 limit. The new path to x 13 is 17 long, which is room for mid markers at spacing 2.
        npc.MoveTo(new Vector3(30, 0, 10));
        // Up to 2000 frames allows for the 0.5 s wait between searches.
        var again = Engine.FramesUntil(() => { EntityManager.Update(t += 0.1); return Shown("DashMid(Clone)") > 0; }, 2000);
        // The guide, entity and templates are cleaned up before the asserts so a failure does not
        // leak them.
        PathGuideManager.RemoveGuide(9010);
        EntityManager.Remove(npc);
        UnityEngine.Object.DestroyImmediate(mid);
        UnityEngine.Object.DestroyImmediate(end);
        Assert.True(first);
        Assert.Equal(0, mids);
        Assert.True(again);
    }
}
