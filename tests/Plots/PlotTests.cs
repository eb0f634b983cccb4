/*
 * Tests that drive plots, dialogs, skills, bullets and buff colours through the Lua bridge and the
 * entity runtime. Ready starts the engine and Lua and puts in no-op Lua modules. Hero registers
 * and initializes an entity, and Plot builds a plot whose tree runs a given node and then switches
 * the followed hero to Walk. Frames steps the engine while advancing the shared clock s_now by
 * 0.05 each frame and feeding it to the main-thread queue and the entity update. Most tests wait
 * for a Lua global set by a callback, or for the hero's Walk mode, as proof that a tree ran to its
 * end.
 */
using System;
using game.ai.dialog;
using game.ai.auxliliary;
using game.ai.client;
using game.ai.entity;
using game.ai.firefx;
using game.ai.machine;
using game.ai.scenetree;
using game.manager;
using game.mono.ai;
using game.mono.data;
using game.scene;
using pure.assetdb;
using pure.utils.fileTools;
using HashCode = pure.utils.mathTools.HashCode;
using pure.lua;
using pure.refactor.serialize;
using pure.stateMachine.machine;
using pure.utils.mathTools;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class PlotTests
{
    /// <summary>
    /// s_now is a fake clock shared by every test in the class. It only grows, starting at 1000,
    /// and each update step adds 0.05.
    /// </summary>
    static double s_now = 1000;

    internal static void Ready()
    {
        Engine.Start();
        LuaManager.Init();
        // The buff_bridge module is replaced by no-op functions; the `or` keeps any module already
        // loaded.
        LuaManager.luaState.DoString("local nop = function() end\n" +
            "package.loaded.buff_bridge = package.loaded.buff_bridge or {setBuffMode = nop, setSightMask = nop, setSlotLock = nop}");
        SceneManager.ready = true;
    }

    internal static CharacterEntity Hero(long id)
    {
        var e = new CharacterEntity { id = id };
        EntityManager.Add(e);
        e.Initialize();
        return e;
    }

    // A plot whose tree runs the given node, then sets the followed hero to Walk.
    internal static mono.scene.Plot Plot(int id, Func<TreeBytes, pure.refactor.serialize.ByteWriter> first)
    {
        var tb = new TreeBytes();
        // The tree is a root over a sequence of the given node and then ChangeMode to Walk, so the
        // hero only reaches Walk once the first node has finished.
        var data = tb.Tree(tb.Node(typeof(SceneActRoot), new object[0],
            tb.Node(typeof(SceneComposite_Sequence), new object[0], first(tb),
                tb.Node(typeof(SceneNpc_ChangeMode), new object[] { "mode", (int)ActionMode.Walk }))));
        var go = new GameObject("plot");
        // The plot object stays inactive while its act data is serialized and its id and action
        // are set.
        go.SetActive(false);
        var acts = go.AddComponent<mono.data.SceneActData>();
        TreeBytes.Serialize(acts, data);
        var plot = go.AddComponent<mono.scene.Plot>();
        plot.plotId = id;
        plot.action = acts;
        go.SetActive(true);
        return plot;
    }

    internal static bool Frames(Func<bool> done)
    {
        return Engine.FramesUntil(() =>
        {
            // The main-thread queue and the entity update get the same time, so 20 frames move the
            // clock 1 second.
            EntityManager.mainThread.Execute(s_now += 0.05);
            EntityManager.Update(s_now);
            return done();
        });
    }

    [Fact]
    public void Plot_played_from_lua_runs_its_tree_to_the_end_and_calls_back()
    {
        Ready();
        var hero = Hero(6101);
        SceneCenter.followTarget = hero;
        // The 0.2-second wait needs about 4 frames of 0.05 before the Walk step can run.
        var plot = Plot(61, tb => tb.Node(typeof(SceneDeco_Wait), new object[] { "duration", 0.2f }));

        LuaManager.luaState.DoString("plot_done = false\n" +
            "plot_started = CS.game.lua.BridgeLuaMissionManager.PlayPlot(61, {onComplete = function() plot_done = true end, Dispose = function() end})");
        var g = LuaManager.luaState.Global;
        Assert.True(g.Get<bool>("plot_started"));
        // Right after starting, the hero must not be walking yet, which shows the wait node holds
        // the sequence.
        Assert.NotEqual(ActionMode.Walk, hero.mode);
        Assert.True(Frames(() => g.Get<bool>("plot_done")));
        Assert.Equal(ActionMode.Walk, hero.mode);
        Assert.True(plot.Done());
        EntityManager.Remove(hero);
        SceneCenter.followTarget = null;
    }

    [Fact]
    public void Locking_plot_destroyed_while_playing_unlocks_the_scene_and_releases_its_callback()
    {
        Ready();
        var hero = Hero(6108);
        SceneCenter.followTarget = hero;
        var plot = Plot(66, tb => tb.Node(typeof(SceneDeco_Wait), new object[] { "duration", 100f }));
        // Plot mode makes the plot lock the scene. The 100-second wait keeps it playing until it
        // is destroyed.
        plot.mode = SceneSpecialMode.Plot;

        LuaManager.luaState.DoString("plot_freed = false\n" +
            "CS.game.lua.BridgeLuaMissionManager.PlayPlot(66, {onComplete = function() end, Dispose = function() plot_freed = true end})");
        var locked = Frames(() => SceneManager.specialMode == SceneSpecialMode.Plot);
        // Destroying the plot while it plays must return specialMode to None and call the Lua
        // table's Dispose.
        UnityEngine.Object.DestroyImmediate(plot.gameObject);
        EntityManager.Remove(hero);
        SceneCenter.followTarget = null;
        Assert.True(locked);
        Assert.Equal(SceneSpecialMode.None, SceneManager.specialMode);
        Assert.True(LuaManager.luaState.Global.Get<bool>("plot_freed"));
    }

    [Fact]
    public void Dialog_tree_reaches_lua_as_its_table()
    {
        Ready();
        var npc = Hero(6102);
        var tb = new TreeBytes();
        var data = tb.Tree(tb.Node(typeof(DialogRoot), new object[0],
            tb.Node(typeof(Dialog_Group), new object[] { "langKey", 11, "weight", 2f },
                tb.Node(typeof(Dialog_Content), new object[] { "langKey", 12, "heroId", -1, "audio", "snd/hello.mp3" }),
                tb.Node(typeof(Dialog_Button), new object[] { "phase", 1 }))));
        var dialog = new GameObject("npc").AddComponent<mono.ai.NpcDialogData>();
        TreeBytes.Serialize(dialog, data);
        npc.Attach(dialog);

        LuaManager.luaState.DoString("local d = CS.game.lua.BridgeCallEntity.GetDialog(6102)\n" +
            "local g = d[1]\n" +
            "dialog_seen = g.langKey .. ':' .. g.weight .. ':' .. g.children[1].cmd .. ':' .. g.children[1].langKey .. ':' .. g.children[1].audio .. ':' .. tostring(g.children[1].heroId) .. ':' .. g.children[2].cmd .. ':' .. g.children[2].phase");
        // The expected string requires the weight to arrive as 2.0, the audio as "hello" from
        // "snd/hello.mp3", heroId -1 as nil, and each child's cmd as content or button.
        Assert.Equal("11:2.0:content:12:hello:nil:button:1", LuaManager.luaState.Global.Get<string>("dialog_seen"));
        EntityManager.Remove(npc);
    }

    [Fact]
    public void Server_transform_pushed_from_lua_moves_the_entity_it_names()
    {
        Ready();
        // The machine holds one AIAct_FollowPosition action for Npc entities. One update after
        // loading it must give the entity an operation receiver.
        var cpx = CpxDecoder.DecodeSingle(MachineNodeTests.OneActionMachine(typeof(AIAct_FollowPosition), "type", (int)EntityType.Npc));
        var npc = Hero(6103);
        npc.runtimeController.ChangeSource(cpx);
        EntityManager.Update(s_now += 0.05);
        Assert.NotNull(npc.operation.receiver);

        // Lua builds and executes a server transform for entity 6103 at frame 5, targeting (3, 0,
        // 4).
        LuaManager.luaState.DoString("local a = CS.game.ai.client.Action_Transform()\n" +
            "a.id = 6103; a.frame = 5; a.position = CS.UnityEngine.Vector3(3, 0, 4)\n" +
            "a:Execute()");
        var start = Vector3.Distance(npc.position, new Vector3(3, 0, 4));
        // The test passes once the entity has covered half its starting distance, so it does not
        // need to arrive.
        Assert.True(Frames(() => Vector3.Distance(npc.position, new Vector3(3, 0, 4)) < start * 0.5f));
        EntityManager.Remove(npc);
    }

    /// <summary>
    /// Writes the zipped tree into the persistent cache under its name and hash, reads it, and
    /// installs a new AssetDB holding only that tree. It returns the previous instance so the
    /// caller can restore it afterwards.
    /// </summary>
    internal static AssetDB UseTree(string name, byte[] file)
    {
        // The hash and fileSize are taken from the unzipped bytes, while the cached file holds the
        // zipped form.
        var tree = new Asset_Tree { file = $"tree/{name}.bytes", storge = AssetStorge.Persist, fileSize = file.Length, hashCode = HashCode.Parse(FileHash.ComputeMD5(file)) };
        FileTools.WriteFile($"{FileTools.persistentCachePath}/tree/{name}.bytes.{tree.hashCode}", ByteArrayTools.Zip(file, 0, file.Length));
        tree.Read();
        var db = new AssetDB();
        db.Add(AssetType.Tree, tree);
        var prev = AssetDB.instance;
        AssetDB.SetInstance(db);
        return prev;
    }

    [Fact]
    public void Skill_played_from_lua_emits_a_bullet_whose_hit_table_reaches_lua()
    {
        Ready();
        World.Ready();
        var tb = new TreeBytes();
        // The package "shot" emits one bullet at the target, flies at speed 5 for at most 3, then
        // collides within radius 2 with at most one enemy and runs the hit over its targets.
        var file = tb.Package("shot", tb.Node(typeof(FireFxRoot), new object[0],
            tb.Node(typeof(BulletEmitter_Normal), new object[] { "numParticle", 1, "maxDistance", 5f, "destinyMode", (int)BulletPositionMode.Target },
                tb.Node(typeof(BulletAct_Fly), new object[] { "speed", 5f, "useMaxDistance", true, "maxDistance", 3f }),
                tb.Node(typeof(FirefxComposite_Sequence), new object[0],
                    tb.Node(typeof(BulletAct_Collide), new object[] { "radius", 2f, "mode", (int)Relation.Enemy, "maxCount", 1 }),
                    tb.Node(typeof(FireFxHit_IterTargets), new object[0])))));
        var prev = UseTree("fx", file);
        var host = Hero(6104);
        host.Attach(new Aux_RelationNpc());
        host.Attach(new Aux_ServerData());
        host.relation = Relation.Ally;
        var target = Hero(6105);
        target.Attach(new Aux_ServerData());
        target.relation = Relation.Enemy;
        host.MoveTo(new Vector3(5, 0, 5));
        // The target sits 1.1 east of the host, inside both the 3-unit flight and the radius-2
        // collision.
        target.MoveTo(new Vector3(6.1f, 0, 5));
        EntityManager.Update(s_now += 0.05);

        LuaManager.luaState.DoString("local nop = function() end\n" +
            "package.loaded.skill_bridge = setmetatable({fight = function(t) hit = t.hostId .. '>' .. t.targetId end}, {__index = function() return nop end})\n" +
            "hit = nil\n" +
            "CS.game.lua.BridgeCallBuff.PlaySkill(6104, 6105, {uuid = 1, minRange = 0, maxRange = 5, animSpeed = 1, fireRangeMul = 1, locateMode = 0, skillId = 77, typeSkillId = 7, fireMode = 0, cd = 1, fxlist = {'shot'},\n" +
            "  getBuffProperty = function() return 0 end, canBreak = function() return 0 end, setStyle = nop})");
        var g = LuaManager.luaState.Global;
        Assert.NotNull(host.GetAttach<Aux_Skill>());
        Assert.True(Frames(() => g.Get<string>("hit") != null));
        Assert.Equal("6104>6105", g.Get<string>("hit"));
        // The previous AssetDB is restored before the entities are removed.
        AssetDB.SetInstance(prev);
        EntityManager.Remove(host);
        EntityManager.Remove(target);
    }

    [Fact]
    public void Buff_colour_set_from_lua_reaches_the_entity_material_as_sent()
    {
        Ready();
        var npc = Hero(6110);
        var go = new GameObject("tinted");
        var shown = go.AddComponent<MeshRenderer>();
        shown.material = new Material(Shader.Find("npc"));
        npc.Attach(new SingleRenderer(go, null));
        go.SetActive(true);
        // 0x336699FF packs to more than 2^24, like any colour with some red.
        LuaManager.luaState.DoString("CS.game.lua.BridgeCallBuff.SetColor(6110, 1, 0x336699FF, 1e9)");
        // The expected colour comes from the same integer through ColorUtils.IntToColor and is
        // compared for exact equality.
        var sent = pure.utils.color.ColorUtils.IntToColor(0x336699FF);
        var applied = Frames(() => shown.material.GetColor(pure.utils.material.ShaderProperty.BuffColor) == sent);
        var seen = shown.material.GetColor(pure.utils.material.ShaderProperty.BuffColor);
        EntityManager.Remove(npc);
        UnityEngine.Object.DestroyImmediate(go);
        // On failure the message shows the colour the material actually held.
        Assert.True(applied, seen.ToString());
    }

    // A bullet at the given place, headed for (0, 0, 5), with its input at time 10.
    static BulletInput Bullet(Vector3 at)
    {
        // The bullet runs at time scale 1 and heads for (0, 0, 5).
        var bullet = new ClientBullet { timeScale = new pure.utils.timeScale.TimeScale(1, 1), destinty = new Vector3(0, 0, 5) };
        bullet.MoveTo(at);
        return new BulletInput { bullet = bullet, workData = new pure.behavior.BtWorkData(1), now = 10 };
    }

    [Fact]
    public void Falling_bullet_moves_toward_its_destination()
    {
        Ready();
        var input = Bullet(Vector3.zero);
        var fall = new BulletAct_Fall { speed = 5 };
        var output = new BulletOutput();
        // The first update at time 10 starts the fall. The second at 10.4 moves 0.4 times speed 5,
        // which is 2 units, so the bullet goes from z 0 to z 2.
        fall.Update(input, output);
        input.now = 10.4;
        fall.Update(input, output);
        Assert.Equal(2f, input.bullet.position.z, 3);

        var awayInput = Bullet(new Vector3(0, 0, 1));
        fall.Update(awayInput, output);
        awayInput.now = 10.4;
        fall.Update(awayInput, output);
        // Starting from z 1, the same 2 units toward z 5 bring it to z 3.
        Assert.Equal(3f, awayInput.bullet.position.z, 3);
    }

    [Fact]
    public void Backward_flying_bullet_flies_from_its_destination_back_to_where_it_was()
    {
        Ready();
        var input = Bullet(new Vector3(0, 0, 2));
        var fly = new BulletAct_Fly { speed = 5, direction = BulletFlyDirection.Backward };
        var output = new BulletOutput();
        // Flying backward from destination z 5 to the start at z 2 covers 3 units, which at speed
        // 5 takes 0.6 s, so by time 11 the bullet is back at z 2.
        fly.Update(input, output);
        input.now = 11;
        fly.Update(input, output);
        Assert.Equal(2f, input.bullet.position.z, 3);
    }

    [Fact]
    public void Emitter_without_wait_keeps_its_effect_running_for_its_duration()
    {
        Ready();
        var host = Hero(6111);
        var tb = new TreeBytes();
        var root = pure.database.tree.Bin2Tree.Read<FireFxRoot>(tb.Tree(tb.Node(typeof(FireFxRoot), new object[0],
            tb.Node(typeof(BulletEmitter_Normal), new object[] { "time", 0f, "duration", 1f, "numParticle", 0 }))), "emit_hold");
        var runner = new FxFireRunner(host, root);
        runner.Tick(20);
        // At 0.5 s into the 1-second duration the runner must still be busy, and by 1.5 s it must
        // be done.
        runner.Tick(20.5);
        var runningMidway = !runner.Done;
        runner.Tick(21.5);
        EntityManager.Remove(host);
        Assert.True(runningMidway);
        Assert.True(runner.Done);
    }

    [Fact]
    public void Speak_panel_node_whose_panel_cannot_open_lets_the_plot_end()
    {
        Ready();
        var hero = Hero(6107);
        SceneCenter.followTarget = hero;
        // The panel name matches no panel, and the plot must still reach its Walk step and call
        // onComplete.
        var plot = Plot(65, tb => tb.Node(typeof(SceneAct_SpeakPanel), new object[] { "panel", "NoSuchSpeakPanel" }));

        LuaManager.luaState.DoString("speak_done = false\n" +
            "CS.game.lua.BridgeLuaMissionManager.PlayPlot(65, {onComplete = function() speak_done = true end, Dispose = function() end})");
        var g = LuaManager.luaState.Global;
        var done = Frames(() => g.Get<bool>("speak_done"));
        EntityManager.Remove(hero);
        SceneCenter.followTarget = null;
        UnityEngine.Object.DestroyImmediate(plot.gameObject);
        Assert.True(done);
        Assert.Equal(ActionMode.Walk, hero.mode);
    }
}
