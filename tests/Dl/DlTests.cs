/*
 * Integration tests that drive game code through its Lua bridges and the engine frame loop. Each
 * test readies the world, builds entities, GameObjects, serialized behaviour trees or Lua tables,
 * and runs frames until a condition holds. It then removes everything it registered before
 * asserting, so a failing assertion cannot leave entities, listeners or objects behind for later
 * tests in the same collection. Entity registers and initializes characters, Frames advances the
 * shared clock while updating EntityManager, and TreeBytes builds the trees that SceneActData or
 * Bin2Tree consume.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using dl.ai.scene;
using dl.entity.impl;
using dl.runtime;
using dl.server;
using game.ai.client;
using game.ai.entity;
using game.ai.scenetree;
using game.lua;
using game.manager;
using pure.lua;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.Audio;
using XLua;
using Xunit;

[Collection("engine")]
public class DlTests
{
    /// <summary>
    /// Clock shared by every test: Frames and the direct updates each add 0.05, so time only moves
    /// forward across tests; starting from 5000, twenty frames reach about 5001.
    /// </summary>
    static double s_now = 5000;

    /// <summary>
    /// Adds the entity to EntityManager before Initialize runs, so the caller must later pass it to
    /// EntityManager.Remove.
    /// </summary>
    static CharacterEntity Entity(long id, EntityType type, NpcType npc = 0)
    {
        var e = new CharacterEntity { id = id, entityType = type, npcType = npc };
        EntityManager.Add(e);
        e.Initialize();
        return e;
    }

    [Fact]
    public void Lua_table_cast_to_a_bridged_interface_is_called_back_and_missing_functions_are_skipped()
    {
        World.Ready();
        // DoString returns the chunk's results; element 0 is the returned table.
        var tb = LuaManager.luaState.DoString("return {prefab = 'fx/ep.prefab', duration = 2.5, onQuickComplete = function(self) self.quick = true end}")[0] as LuaTable;
        var ep = tb.Cast<IEpisode>();
        // The cast must produce a generated bridge wrapper, not a reflection proxy, for the rest
        // of the test to mean anything.
        Assert.StartsWith("XLua.CSObjectWrap.", ep.GetType().FullName);
        Assert.Equal("fx/ep.prefab", ep.prefab);
        Assert.Equal(2.5f, ep.duration);
        // The Lua function receives the table as self, so the flag lands on tb itself.
        ep.onQuickComplete();
        Assert.True(tb.Get<bool>("quick"));
        var panel = LuaManager.luaState.DoString("return {getPanel = function(self) return 'Announce' end, show = function(self, s) self.shown = s end}")[0] as LuaTable;
        var p = panel.Cast<dl.ai.scene.IPlotAnnouncePanel>();
        p.show("hello");
        // The panel table defines no hide function, and this call is expected to do nothing rather
        // than throw.
        p.hide();
        Assert.Equal("Announce", p.getPanel());
        Assert.Equal("hello", panel.Get<string>("shown"));
    }

    /// <summary>
    /// Each frame advances s_now by 0.05 and updates all entities before checking done; returns
    /// what Engine.FramesUntil reports, which the tests treat as whether the condition was reached.
    /// </summary>
    static bool Frames(System.Func<bool> done)
    {
        return Engine.FramesUntil(() =>
        {
            EntityManager.Update(s_now += 0.05);
            return done();
        });
    }

    [Fact]
    public void Plot_tree_acts_tell_field_center_and_show_then_hide_the_lua_announce_panel()
    {
        World.Ready();
        var hero = Entity(9301, EntityType.Player);
        SceneCenter.followTarget = hero;
        var tb = new TreeBytes();
        var data = tb.Tree(tb.Node(typeof(SceneActRoot), new object[0],
            tb.Node(typeof(SceneComposite_Sequence), new object[0],
                tb.Node(typeof(SceneAct_EnterSecure), new object[0]),
                tb.Node(typeof(ScenePlot_Announce), new object[] { "luaFile", "ui/announce_panel.lua", "langTxt", "Safe zone" }))));
        var go = new GameObject("plot");
        // The object stays inactive while components are added, so Plot's activation-time code
        // already sees plotId and action when SetActive(true) runs.
        go.SetActive(false);
        var acts = go.AddComponent<mono.data.SceneActData>();
        TreeBytes.Serialize(acts, data);
        var plot = go.AddComponent<mono.scene.Plot>();
        plot.plotId = 93;
        plot.action = acts;
        go.SetActive(true);
        // Preloading package.loaded makes requires of field_center and announce_panel resolve to
        // these tables; hide copies the shown text into hidden, so "Safe zone" there proves show
        // ran before hide.
        LuaManager.luaState.DoString("plot_done = false\n" +
            "package.loaded.field_center = {enterSecure = function() secure_in = (secure_in or 0) + 1 end}\n" +
            "package.loaded.announce_panel = {getPanel = function(self) return 'Announce' end, show = function(self, s) announced = s end, hide = function(self) hidden = announced end}\n" +
            "CS.game.lua.BridgeLuaMissionManager.PlayPlot(93, {onComplete = function() plot_done = true end, Dispose = function() end})");
        var g = LuaManager.luaState.Global;
        var done = Frames(() => g.Get<bool>("plot_done"));
        // Cleanup comes before the asserts so that it still happens if one of them fails.
        SceneCenter.followTarget = null;
        EntityManager.Remove(hero);
        Assert.True(done);
        Assert.Equal(1, g.Get<int>("secure_in"));
        Assert.Equal("Safe zone", g.Get<string>("hidden"));
    }

    [Fact]
    public void Machine_data_action_attaches_the_visibility_auxiliary_to_its_entity()
    {
        World.Ready();
        // A machine containing only the visibility action; after one EntityManager update the NPC
        // running it should carry the auxiliary.
        var cpx = pure.stateMachine.machine.CpxDecoder.DecodeSingle(MachineNodeTests.OneActionMachine(typeof(dl.ai.entity.AIAct_AddVisibilityAux), "setting", 0));
        var npc = Entity(9401, EntityType.Npc, NpcType.Npc);
        npc.runtimeController.ChangeSource(cpx);
        EntityManager.Update(s_now += 0.05);
        EntityManager.Remove(npc);
        // If the auxiliary is missing, ?. yields null and Assert.Same fails instead of throwing.
        Assert.Same(npc, npc.GetAttach<dl.ai.entity.Aux_Visibility>()?.entity);
    }

    [Fact]
    public void Skill_tree_checks_the_career_then_shows_the_skill_name_on_the_ui_base_layer()
    {
        World.Ready();
        UiWorld.Ready();
        var holder = new GameObject("dl_templates");
        // The inactive holder keeps the template out of the live scene; the AssetDB entry and the
        // bundle content let the prefab path resolve when the skill node loads it.
        holder.SetActive(false);
        var skillName = new GameObject("SkillName_Fire", typeof(RectTransform));
        skillName.transform.SetParent(holder.transform, false);
        pure.assetdb.AssetDB.instance.Add(pure.assetdb.AssetType.Prefab, new pure.assetdb.Asset_Prefab { file = "Assets/Res/UI/SkillName_Fire.prefab", bundleName = "ui/views.ab", guid = new HashCode(95, 1) });
        AssetBundle.AddContent("Assets/Res/UI/SkillName_Fire.prefab", skillName);
        var hero = Entity(9501, EntityType.Player);
        hero.Attach(new game.ai.auxliliary.Aux_Host());
        // Career 3 matches the careerId of 3 in the check node, so the sequence goes on to the
        // skill name node.
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallEntity.SetCareer(3)");
        var tb = new TreeBytes();
        var root = pure.database.tree.Bin2Tree.Read<game.ai.firefx.FireFxRoot>(tb.Tree(tb.Node(typeof(game.ai.firefx.FireFxRoot), new object[0],
            tb.Node(typeof(game.ai.firefx.FirefxComposite_Sequence), new object[0],
                tb.Node(typeof(dl.ai.fx.FireFxAct_CheckCareer), new object[] { "careerId", 3, "value", true }),
                tb.Node(typeof(dl.ai.fx.FireFxAct_SkillName), new object[] { "prefab", "Assets/Res/UI/SkillName_Fire.prefab", "duration", 1e7f })))), "skill_fire");
        var runner = new game.ai.firefx.FxFireRunner(hero, root);
        var layer = game.mediator.CanvasManager.uiGroup.GetLayerByName("Base").transform;
        var shown = Frames(() =>
        {
            if (!runner.Done) runner.Tick(s_now);
            // The Transform returned by Find converts to false while the clone is absent.
            return layer.Find("SkillName_Fire(Clone)");
        });
        EntityManager.Remove(hero);
        Assert.True(runner.Done);
        Assert.True(shown);
    }

    [Fact]
    public void Arena_loaded_in_the_scene_makes_players_neutral_until_lua_starts_the_field()
    {
        World.Ready();
        var a = Entity(9101, EntityType.Player);
        var b = Entity(9102, EntityType.Player);
        a.Attach(new Aux_ClientHost());
        b.Attach(new Aux_ClientHost());
        var go = new GameObject("arena");
        go.AddComponent<BattleFieldArena>();
        // A start time 60 seconds ahead keeps the arena waiting, so the relation stays neutral
        // (0); a start time one second in the past starts the field and makes the two players
        // enemies.
        var now = BridgeCallLua.GetSystemTime();
        LuaManager.luaState.DoString("CS.dl.server.BridgeFieldArena.Start(" + (now + 60) + ")");
        var before = a.GetRelationTo(b);
        LuaManager.luaState.DoString("CS.dl.server.BridgeFieldArena.Start(" + (now - 1) + ")");
        var after = a.GetRelationTo(b);
        Object.DestroyImmediate(go);
        EntityManager.Remove(a);
        EntityManager.Remove(b);
        Assert.Equal((Relation)0, before);
        Assert.Equal(Relation.Enemy, after);
        // Destroying the arena object must clear the scene-wide relation modifier.
        Assert.Null(SceneCenter.relationModifier);
    }

    [Fact]
    public void Display_setting_from_lua_hides_monsters_on_the_entity_managers_late_update()
    {
        World.Ready();
        var monster = Entity(9201, EntityType.Npc, NpcType.Npc);
        var player = Entity(9202, EntityType.Player);
        // Display setting 2 is the one under which monsters get masked while players do not.
        LuaManager.luaState.DoString("local V = CS.dl.entity.impl.EntityVisibiltyManager\nV.SetDisplaySetting(2)\nV.Start()");
        EntityManager.Update(s_now += 0.05);
        var hidden = monster.shaderCollection.mask;
        EntityVisibiltyManager.SetDisplaySetting(0);
        // Builds a delegate for the private static Update and removes it from onLateUpdate,
        // undoing the subscription made by Start so the handler does not keep running in later
        // tests.
        EntityManager.onLateUpdate -= (EntityManager.OnPostUpdate)System.Delegate.CreateDelegate(typeof(EntityManager.OnPostUpdate), typeof(EntityVisibiltyManager).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Static));
        EntityManager.Remove(monster);
        EntityManager.Remove(player);
        Assert.Equal(RenderMask.Masked, hidden);
        Assert.Equal(RenderMask.None, player.shaderCollection.mask);
    }

    [Fact]
    public void Volumes_from_lua_reach_the_scene_mixer_in_decibels()
    {
        World.Ready();
        var go = new GameObject("audio");
        go.SetActive(false);
        var solo = go.AddComponent<SoloAudioMixer>();
        // The mixer is assigned while the object is inactive, so SoloAudioMixer finds it when it
        // activates.
        solo.mixer = new AudioMixer();
        go.SetActive(true);
        LuaManager.luaState.DoString("CS.dl.runtime.DeviceInfo.SetMusicVolume(0.1)\nCS.dl.runtime.DeviceInfo.SetSoundEffectVolume(1.5)");
        // The mixer's private m_Floats dictionary holds the last value set for each exposed
        // parameter.
        var floats = (Dictionary<string, float>)typeof(AudioMixer).GetField("m_Floats", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(solo.mixer);
        Object.DestroyImmediate(go);
        // For these inputs, 0.1 on Music must come out as 0 and 1.5 on Sound as 20.
        Assert.Equal(0f, floats["Music"]);
        Assert.Equal(20f, floats["Sound"]);
        Assert.Null(SoloAudioMixer.Instance);
    }

    // Two plots on one act data whose tree plays the skeleton node (given duration and loopTime)
    // on panel SkelStage.
    static mono.scene.Plot[] SkelPlots(float duration, int loopTime, out game.mediator.GameMediator stage)
    {
        World.Ready();
        UiWorld.Ready();
        // The SkelStage panel prefab is registered and opened on the Base layer, and the dancer
        // prefab supplies the SkeletonGraphic that each run instantiates.
        UiWorld.Prefab("Assets/Res/UI/SkelStage.prefab", "SkelStageView", typeof(mono.ui.PPanel));
        stage = UiWorld.Open("SkelStage", game.mediator.enums.MediatorType.Free, "Base", "");
        UiWorld.Prefab("Assets/Res/UI/Skel_Dancer.prefab", "Skel_Dancer", typeof(Spine.Unity.SkeletonGraphic));
        var tb = new TreeBytes();
        var acts = new GameObject("skel acts").AddComponent<mono.data.SceneActData>();
        TreeBytes.Serialize(acts, tb.Tree(tb.Node(typeof(SceneActRoot), new object[0], tb.Node(typeof(SceneComposite_Sequence), new object[0],
            tb.Node(typeof(SceneAct_PlaySkeletonAnimation), new object[] { "prefab", "Assets/Res/UI/Skel_Dancer.prefab", "panel", "SkelStage", "duration", duration, "loopTime", loopTime, "animName", "dance" })))));
        return new[] { 97, 98 }.Select(id =>
        {
            var go = new GameObject("plot");
            go.SetActive(false);
            var plot = go.AddComponent<mono.scene.Plot>();
            (plot.plotId, plot.action) = (id, acts);
            go.SetActive(true);
            return plot;
        }).ToArray();
    }

    static void DropSkelPlots(mono.scene.Plot[] plots, CharacterEntity hero)
    {
        // Both plots share a single act object, so it is destroyed once through the first plot.
        Object.DestroyImmediate(plots[0].action.gameObject);
        foreach (var p in plots) Object.DestroyImmediate(p.gameObject);
        EntityManager.Remove(hero);
        game.mediator.PanelManager.Close("SkelStage");
    }

    [Fact]
    public void Skeleton_animation_node_shared_by_two_playing_plots_plays_on_the_instance_each_one_shows()
    {
        // Two plots on one act data run the same node, each with its own instance.
        var plots = SkelPlots(1e7f, 1000000, out var stage);
        var hero = Entity(9701, EntityType.Player);
        Spine.Unity.SkeletonGraphic[] Shown() => stage.transform.GetComponentsInChildren<Spine.Unity.SkeletonGraphic>();
        plots[0].Play(hero);
        Frames(() => Shown().Length == 1);
        var first = Shown()[0];
        plots[1].Play(hero);
        Frames(() => Shown().Length == 2);
        string played = null;
        // Only the second instance is listened to, so reading "dance" proves the second plot plays
        // on its own skeleton rather than on the first one.
        Shown().Single(s => s != first).AnimationState.Complete += e => played = e.AnimationName;
        Frames(() => played != null);
        DropSkelPlots(plots, hero);
        Assert.Equal("dance", played);
    }

    [Fact]
    public void Skeleton_animation_node_shared_by_two_plots_ends_each_one_after_its_own_loops()
    {
        // With no duration each run ends after its own instance has looped twice.
        var plots = SkelPlots(0f, 2, out _);
        var hero = Entity(9702, EntityType.Player);
        foreach (var p in plots) p.Play(hero);
        // Succeeds only once every plot reports Done, so an early finish by one plot is not
        // enough.
        var done = Frames(() => plots.All(p => p.Done()));
        DropSkelPlots(plots, hero);
        Assert.True(done);
    }
}
