using System;
using System.Collections.Generic;
using System.IO;
using game.manager;
using game.mediator;
using pure.assetdb;
using pure.lua;
using pure.refactor.serialize;
using pure.ticker;
using pure.ui;
using pure.utils.mathTools;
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
            var setting = root.AddComponent<LayerSetting_Dll.Runtime>();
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
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(templates.transform, false);
        foreach (var c in components) go.AddComponent(c);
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

    // Tree bytes in Bin2Tree's format: string table, then nodes of (code, fields, children).
    public class Tree
    {
        readonly List<string> _strings = new List<string>();

        int S(string s)
        {
            var i = _strings.IndexOf(s);
            if (i < 0) { _strings.Add(s); i = _strings.Count - 1; }
            return i;
        }

        public ByteWriter Node(Type t, object[] fields, params ByteWriter[] children)
        {
            var w = new ByteWriter();
            w.WriteInt(GUID.GetHashCode(t.FullName));
            var block = new ByteWriter();
            for (int i = 0; i < fields.Length; i += 2)
            {
                block.WriteInt(S((string)fields[i]));
                var v = new ByteWriter();
                switch (fields[i + 1])
                {
                    case string s: v.WriteInt(S(s)); break;
                    case bool b: v.WriteByte((byte)(b ? 1 : 0)); break;
                    case float f: v.WriteFloat(f); break;
                    default: v.WriteInt(Convert.ToInt32(fields[i + 1])); break;
                }
                block.WriteChild(v);
            }
            w.WriteChild(block);
            w.WriteInt(children.Length);
            foreach (var c in children) w.WriteChild(c);
            return w;
        }

        public byte[] Bytes(ByteWriter root)
        {
            var strings = new ByteWriter();
            foreach (var s in _strings) strings.WriteString(s);
            var w = new ByteWriter();
            w.WriteChild(strings);
            w.WriteChild(root);
            return w.ToBuffer();
        }
    }
}
