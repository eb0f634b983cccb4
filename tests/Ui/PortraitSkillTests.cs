/*
 * Checks that a preview with one portrait skill loads its body model, plays the skill's
 * fire-effect tree and reports completion to a listener set from Lua. The tree and the body prefab
 * are built in code and registered before the preview starts.
 */
using System.Reflection;
using game.ai.entity;
using game.ai.firefx;
using game.mono.mono;
using game.ui;
using pure.assetdb;
using pure.lua;
using pure.refactor.serialize;
using pure.utils.fileTools;
using pure.utils.mathTools;
using UnityEngine;
using Xunit;
using HashCode = pure.utils.mathTools.HashCode;

[Collection("engine")]
public class PortraitSkillTests
{
    [Fact]
    public void Preview_plays_its_skill_tree_and_calls_back_the_lua_listener()
    {
        UiWorld.Ready();
        World.Ready();
        var tb = new TreeBytes();
        // A root with one 0.05-second time decorator, so the skill ends within a few frames.
        var file = tb.Package("preview_fx", tb.Node(typeof(FireFxRoot), new object[0], tb.Node(typeof(FirefxDeco_Time), new object[] { "duration", 0.05f })));
        var tree = new Asset_Tree { file = "tree/preview_fx.bytes", storge = AssetStorge.Persist, fileSize = file.Length, hashCode = HashCode.Parse(FileHash.ComputeMD5(file)) };
        // Writes the tree zipped, named with the hash recorded in the asset, before tree.Read
        // loads it.
        FileTools.WriteFile($"{FileTools.persistentCachePath}/tree/preview_fx.bytes.{tree.hashCode}", ByteArrayTools.Zip(file, 0, file.Length));
        tree.Read();
        AssetDB.instance.Add(AssetType.Tree, tree);
        var body = UiWorld.Child(UiWorld.templates, "body");
        AssetDB.instance.Add(AssetType.Prefab, new Asset_Prefab { file = "Assets/Res/Avatar/body.prefab", bundleName = "ui/views.ab", guid = new HashCode(98, 1) });
        AssetBundle.AddContent("Assets/Res/Avatar/body.prefab", body);

        var go = new GameObject("preview");
        go.SetActive(false);
        var preview = go.AddComponent<mono.scene.CombineModelPreview>();
        var skill = UiWorld.Child(go, "skill", typeof(mono.ui.PortraitSkill)).GetComponent<mono.ui.PortraitSkill>();
        skill.firefx = "preview_fx";
        // The skill list is a private field, set by reflection while the object is inactive so it
        // is in place when the preview is activated.
        typeof(CombineModelPreview_Dll).GetField("_skills", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(preview, new PortraitSkill_Dll[] { skill });
        go.SetActive(true);
        // The slot's prefab id matches the guid given to the body prefab above.
        preview.ChangeRenderer(new[] { new RenderSlot { display = (int)RenderDisplay.DisplayMain, prefab = new HashCode(98, 1) } });
        // More than one child means the body model has joined the skill child.
        Assert.True(Engine.FramesUntil(() => go.transform.childCount > 1));
        LuaManager.luaState.Global.Set("preview", preview);
        // The global is cleared, so only the listener table leads to the flag.
        LuaManager.luaState.DoString("skill_done = false\npreview.skillListener = { onComplete = function() skill_done = true end }\npreview = nil");
        preview.Play(0);

        Assert.True(Engine.FramesUntil(() => LuaManager.luaState.Global.Get<bool>("skill_done")));
        Object.Destroy(go);
    }
}
