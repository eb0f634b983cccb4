using System;
using game.scene;
using pure.assetdb;
using pure.lua;
using pure.refactor.serialize;
using pure.stateMachine.machine;
using pure.ticker;
using pure.utils.fileTools;
using pure.utils.mathTools;
using XLua;
using Xunit;
using static TreeBytes;
using HashCode = pure.utils.mathTools.HashCode;

[Collection("engine")]
public class SceneChangeTests
{
    // One machine "scene_test": a chain of states, one scene act each; a state that ends its act
    // moves on at its end, one whose act keeps running moves on at its next run check.
    static byte[] SceneMachine(params (Type act, CpxTransition.CheckMode next)[] acts)
    {
        var strings = Child(w => { foreach (var s in new[] { "scene_test", "Any", "act" }) w.WriteString(s); });
        var machine = Child(w =>
        {
            w.WriteLong(1);
            w.WriteChild(Child(a => { a.WriteInt(1); a.WriteInt(0); a.WriteInt(0); }));
            w.WriteInt(acts.Length);
            for (var i = 0; i < acts.Length; i++)
            {
                var (act, next) = acts[i];
                var last = i == acts.Length - 1;
                w.WriteChild(Child(st =>
                {
                    st.WriteInt(0);
                    st.WriteInt(2);
                    st.WriteInt(0);
                    st.WriteInt(last ? 0 : 1);
                    if (!last) st.WriteChild(Child(t => { t.WriteInt((int)next); t.WriteInt(i + 1); t.WriteByte(1); t.WriteByte(0); t.WriteByte(0); t.WriteInt(0); }));
                    st.WriteInt(1);
                    st.WriteByte(0);
                    st.WriteInt(1);
                    st.WriteChild(Child(c => { c.WriteInt(GUID.GetHashCode(act.FullName)); c.WriteLong(i); c.WriteChild(new ByteWriter()); c.WriteInt(0); }));
                }));
            }
            w.WriteInt(0);
            w.WriteInt(0);
        });
        var controller = Child(w => { w.WriteInt(0); w.WriteInt(0); w.WriteInt(1); w.WriteChild(machine); });
        return Child(w => { w.WriteChild(strings); w.WriteChild(Child(p => p.WriteChild(controller))); }).ToBuffer();
    }

    // Writes the machine under the name, registers it with the place's scene and changes to it from Lua data.
    static (SceneEntity scene, LuaEnv lua) Change(string name, int placeId, params (Type act, CpxTransition.CheckMode next)[] acts)
    {
        Engine.Start();
        var bytes = SceneMachine(acts);
        var hash = HashCode.Parse(FileHash.ComputeMD5(bytes));
        FileTools.WriteFile($"{FileTools.persistentCachePath}/machine/{name}.bytes.{hash}", ByteArrayTools.Zip(bytes, 0, bytes.Length));
        var am = new Asset_Machine { file = $"machine/{name}.bytes", storge = AssetStorge.Persist, hashCode = hash };
        am.Read();
        var db = new AssetDB();
        db.Add(AssetType.Machine, am);
        db.Add(AssetType.Scene, new Asset_Scene { file = $"Assets/Scenes/place_{placeId}.unity", bundleName = "" });
        AssetDB.SetInstance(db);

        LuaManager.Init();
        var lua = LuaManager.luaState;
        lua.DoString("package.loaded.SceneManager = {onSceneLoaded = function() scene_loaded = true end, onSceneStarted = function() scene_started = true end}\n" +
                     "package.loaded.bridge_notify = {notify_start = function() notified = true end}\nscene_started = false");
        var data = lua.DoString<LuaTable>($"return {{id = {placeId}, placeId = {placeId}, sceneType = 1, file = 'Assets/Scenes/place_{placeId}.unity', machine = 'scene_test'}}").Cast<ISceneData>();
        return (SceneManager.ChangeScene(data), lua);
    }

    [Fact]
    public void Lua_scene_data_runs_the_scene_machine_acts_to_a_loaded_and_started_scene()
    {
        var (scene, lua) = Change("scene", 7, (typeof(SceneAct_LoadScene), CpxTransition.CheckMode.End), (typeof(SceneAct_CallLoaded), CpxTransition.CheckMode.Run), (typeof(SceneAct_CallStart), 0));
        Assert.Equal(7, scene.placeId);
        Assert.True(Engine.FramesUntil(() => lua.Global.Get<bool>("scene_started")));
        Assert.True(SceneManager.ready);
        Assert.True(lua.Global.Get<bool>("scene_loaded") && lua.Global.Get<bool>("notified"));
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByPath("Assets/Scenes/place_7.unity").isLoaded);
        scene.Dispose();
    }

    [Fact]
    public void Last_load_action_ends_so_the_scene_machine_goes_on_to_start()
    {
        var (scene, lua) = Change("scene_last", 8, (typeof(SceneAct_LastLoadAction), CpxTransition.CheckMode.End), (typeof(SceneAct_CallStart), 0));
        Assert.True(Engine.FramesUntil(() => lua.Global.Get<bool>("scene_started")));
        scene.Dispose();
        lua.DoString("scene_started, notified = false, false");
    }
}
