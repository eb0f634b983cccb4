using System;
using System.IO;
using game.manager;
using game.mediator;
using game.mediator.enums;
using game.mediator.setting;
using pure.assetdb;
using pure.database.tree;
using pure.lua;
using pure.ticker;
using pure.ui;
using UnityEngine;

// The UI as the start sets it up: canvas groups from a LayerSetting, the Lua env, and code-built prefabs
// served through the asset catalog and a bundle file.
static class UiWorld
{
    static bool s_ready;
    static AssetDB s_db;
    public static readonly string luaDir = Path.Combine(Engine.root, "lua");
    public static GameObject templates { get; private set; }

    public static void Ready()
    {
        Engine.Start();
        if (!s_ready)
        {
            s_ready = true;
            var root = new GameObject("UIRoot", typeof(RectTransform));
            var setting = root.AddComponent<mono.ui.LayerSetting>();
            root.AddComponent<AudioSource>();
            setting.canvas = new[] { Group(root, "Group_Scene", "Hud", "FloatText"), Group(root, "Group_UI", "Base", "Top") };
            CanvasManager.Init(setting);
            Directory.CreateDirectory(luaDir);
            LuaManager.Init();
            LuaManager.luaState.DoString("package.path = [[" + luaDir.Replace('\\', '/') + "/?.lua]]");
            templates = new GameObject("templates");
            templates.SetActive(false);
            s_db = new AssetDB { versionCode = 1 };
            var bundle = new Asset_Bundle { file = "ui/views.ab", storge = AssetStorge.Stream };
            s_db.Add(AssetType.Bundle, bundle);
            Directory.CreateDirectory(Path.GetDirectoryName(bundle.fileURL));
            File.WriteAllBytes(bundle.fileURL, new byte[] { 1 });
        }
        if (AssetDB.instance != s_db)
        {
            AssetDB.SetInstance(s_db);
            AssetUtils.ResetAddressBook();
        }
    }

    static Action s_logic, s_post, s_late;

    // Runs body with the game's frame callbacks (HotfixTicker) installed, then puts back what was there,
    // so other tests don't get the game's ticks.
    public static void WithHotfixTicker(Action body)
    {
        var saved = (GameTicker.logicCallback, GameTicker.postCallback, GameTicker.lateCallback);
        if (s_post == null)
        {
            HotfixTicker.Start();
            (s_logic, s_post, s_late) = (GameTicker.logicCallback, GameTicker.postCallback, GameTicker.lateCallback);
        }
        (GameTicker.logicCallback, GameTicker.postCallback, GameTicker.lateCallback) = (s_logic, s_post, s_late);
        try
        {
            body();
        }
        finally
        {
            (GameTicker.logicCallback, GameTicker.postCallback, GameTicker.lateCallback) = saved;
        }
    }

    // Engine frames with the game's frame callbacks (HotfixTicker: entity manager and its main thread) as at the start.
    public static bool Frames(Func<bool> done, int timeoutMs = 5000)
    {
        var ok = false;
        WithHotfixTicker(() => ok = Engine.FramesUntil(done, timeoutMs));
        return ok;
    }

    static Canvas Group(GameObject root, string name, params string[] layers)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(root.transform, false);
        foreach (var l in layers)
            new GameObject(l, typeof(RectTransform)).transform.SetParent(go.transform, false);
        return go.AddComponent<Canvas>();
    }

    // A prefab built by code, kept under an inactive holder and registered where the loader looks.
    public static GameObject Prefab(string file, string name, params Type[] components)
    {
        var go = Child(templates, name, components);
        s_db.Add(AssetType.Prefab, new Asset_Prefab { file = file, bundleName = "ui/views.ab" });
        AssetBundle.AddContent(file, go);
        return go;
    }

    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    // Opens the panel `name` (prefab Assets/Res/UI/<name>.prefab) as the panel tree sets it, with a Lua file
    // made of the given functions after create and onInit.
    public static GameMediator Open(string name, MediatorType type, string layer, string lua, object arg = null)
    {
        File.WriteAllText(Path.Combine(luaDir, name + "Panel.lua"),
            "local P = {}\nfunction P.create() local o = {} for k, v in pairs(P) do o[k] = v end return o end\n" +
            "function P:onInit(med) self.med = med end\n" + lua + "\nreturn P");
        var t = new TreeBytes();
        PanelManager.ParseRoot(Bin2Tree.Read<PanelSetting_Root>(t.Tree(t.Node(typeof(PanelSetting_Root), new object[0],
            t.Node(typeof(PanelSetting_Module), new object[] { "module", name.ToLower() },
                t.Node(typeof(PanelSetting_Panel), new object[] { "mediatorName", name, "mediatorType", type, "layer", layer, "prefab", "Assets/Res/UI/" + name + ".prefab" },
                    t.Node(typeof(PanelSetting_Lua), new object[] { "luaFile", name + "Panel", "showPhase", ShowHidePhase.BeforeFade }))))), "PanelManager"));
        return PanelManager.Open(name, arg);
    }
}
