/*
 * Runs LuaManager against stub Lua modules written to a temporary lua folder. Ready writes the
 * modules, points package.path at the folder and drains Start, once for the whole run. The tests
 * check that Start required xserver and ran Main.main, and that a tick copies the server time and
 * bias set by GameTicker.updateNow into SystemTime. They also check that Dispose calls
 * onApplicationQuit, and how TryCreateInstance treats a module with and without new.
 */
using System.IO;
using pure.lua;
using pure.ticker;
using XLua;
using Xunit;

[Collection("engine")]
public class LuaTests
{
    /// <summary>
    /// Set on the first Ready call, so the folder, the modules and the Lua env are set up once for
    /// every test in the class.
    /// </summary>
    static bool s_ready;

    // One env for the run, as the game keeps one; plain .lua files come through require's file searchers.
    static void Ready()
    {
        if (s_ready) return;
        s_ready = true;
        Engine.Start();
        var dir = Path.Combine(Engine.root, "lua");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "xserver.lua"), "return {}");
        File.WriteAllText(Path.Combine(dir, "Main.lua"),
            "local M = {}\nfunction M.main() seen_mode = require('xserver').mode; started = (started or 0) + 1 end\n" +
            "function M.onLevelWasLoaded() end\nfunction M.onApplicationQuit() quit = true end\nreturn M");
        File.WriteAllText(Path.Combine(dir, "GameTicker.lua"),
            "local G = {time = 0, bias = 0}\nfunction G.updateNow(now) G.time = now + 100; G.bias = 0.5 end\nreturn G");
        File.WriteAllText(Path.Combine(dir, "Hero.lua"),
            "local H = {kind = 'class'}\nfunction H.new() return {kind = 'instance'} end\nreturn H");
        File.WriteAllText(Path.Combine(dir, "Plain.lua"), "return {kind = 'module'}");
        LuaManager.Init();
        // Replacing package.path makes require look in dir for "?.lua". Backslashes become forward
        // slashes so the path keeps working on Windows.
        LuaManager.luaState.DoString("package.path = [[" + dir.Replace('\\', '/') + "/?.lua]]");
        var e = LuaManager.Start();
        // Start is an enumerator, and stepping it to the end here runs every setup step before any
        // test goes on.
        while (e.MoveNext()) { }
    }

    [Fact]
    public void Start_runs_xserver_then_Main_and_ticker_feeds_server_time_from_lua()
    {
        Ready();
        var g = LuaManager.luaState.Global;
        Assert.Equal(1, g.Get<int>("started"));
        Assert.Equal(0, g.Get<int>("seen_mode"));
        UnityEngine.EngineLoop.Frame();
        LuaManager.Tick(0);
        // After one tick, the server time is the local time plus the 100 that updateNow added.
        Assert.Equal(SystemTime.GetTime() + 100, SystemTime.GetServerTime(), 3);
        Assert.Equal(0.5f, SystemTime.GetServerBias());
        LuaManager.Dispose();
        Assert.True(g.Get<bool>("quit"));
    }

    [Theory]
    [InlineData("scripts/Hero.lua", true, "instance")]
    [InlineData("Plain", false, "module")]
    public void TryCreateInstance_calls_new_when_present_else_gives_the_module(string file, bool created, string kind)
    {
        Ready();
        Assert.Equal(created, LuaManager.TryCreateInstance(file, out LuaTable t));
        Assert.Equal(kind, t.Get<string>("kind"));
    }
}
