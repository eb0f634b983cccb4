// The start: Unity's part for the game's start object (paths, the scene's canvases, the inspector's arguments, frames).
using System;
using System.IO;
using game.entry;
using mono.data.configure;
using pure.assetdb;
using pure.ui;
using UnityEngine;

public static class Program
{
    // host [frames] [data root] [lua root]
    static void Main(string[] argv)
    {
        int frames = argv.Length > 0 ? int.Parse(argv[0]) : 0;
        EngineLoop.Configure(Path.GetFullPath(argv.Length > 1 ? argv[1] : "data"));
        Directory.SetCurrentDirectory(Path.GetFullPath(argv.Length > 2 ? argv[2] : "data/lua"));
        var go = new GameObject("Game");
        var launcher = go.AddComponent<GameLauncher>();
        launcher.args = Scene(go);
        EngineLoop.Run(frames);
    }

    // The scene: the canvas groups with their layers, the native reply object, the arguments set on the start object, and the
    // content of the shipped bundles (blank placeholders for the art, the configure data).
    public static GameArguments Scene(GameObject go)
    {
        var config = ScriptableObject.CreateInstance<ConfigData>();
        config.protoVer = ScriptableObject.CreateInstance<ProtoVersion>();
        AssetBundle.AddContent("Assets/Res/Data/ConfigData.asset", config);
        foreach (var p in new[] { "Panel_SP/EnterLogo", "Panel_SP/PreloadPanel", "Entrance" })
        {
            var prefab = new GameObject(Path.GetFileName(p));
            prefab.SetActive(false);
            if (p.EndsWith("PreloadPanel"))
                foreach (var sub in new[] { "sub_0", "sub_2" })
                    new GameObject(sub).transform.SetParent(prefab.transform, false);
            AssetBundle.AddContent($"Assets/Res/Prelogin/{p}.prefab", prefab);
        }
        go.AddComponent<AudioSource>();
        new GameObject("NativeBridge").AddComponent<mono.native.NativeBridge>();
        var layers = go.AddComponent<mono.ui.LayerSetting>();
        layers.canvas = new Canvas[3];
        string[][] groups = { new[] { "Group_Scene", "Hud", "FloatText" }, new[] { "Group_UI", "Base", "Bottom", "Middle", "Top" }, new[] { "Group_Space", "World" } };
        for (int i = 0; i < groups.Length; i++)
        {
            var c = new GameObject(groups[i][0], typeof(RectTransform));
            c.transform.SetParent(go.transform, false);
            layers.canvas[i] = c.AddComponent<Canvas>();
            for (int j = 1; j < groups[i].Length; j++)
                new GameObject(groups[i][j], typeof(RectTransform)).transform.SetParent(c.transform, false);
        }
        return new GameArguments
        {
            entryLog = EntryLogPolicy.OutputLog | EntryLogPolicy.QueueStep,
            layerSetting = layers,
            configData = "Assets/Res/Data/ConfigData.asset",
            entrance = "Assets/Res/Prelogin/Entrance.prefab",
        };
    }
}
