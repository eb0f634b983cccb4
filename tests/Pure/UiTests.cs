/*
 * Exercises UI components against the test engine. Each fact builds GameObjects or raw vertex
 * data, drives frames through EngineLoop or Engine.FramesUntil, and checks the resulting mesh,
 * sprite, material or event sequence. The language facts share ReadLanguage, which writes a
 * compressed table into the persistent cache under its hash and reads it back, so that XLang and
 * the localized image see the same words, sprites and sounds. The class belongs to the shared
 * "engine" xUnit collection, so it never runs in parallel with the other tests in that collection.
 */
using System.Collections.Generic;
using System.Linq;
using pure.assetdb;
using pure.lang;
using pure.refactor.serialize;
using pure.ui;
using pure.utils.fileTools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using HashCode = pure.utils.mathTools.HashCode;

[Collection("engine")]
public class UiTests
{
    [Fact]
    public void Round_poly_image_mesh_is_built_on_the_frame_and_emptied_without_sprite()
    {
        Engine.Start();
        var go = new GameObject("poly", typeof(RectTransform));
        var img = go.AddComponent<mono.ui.PPolyImage>();
        // The 100 by 100 size gives a round shape of radius 50, which the distance check below
        // expects.
        img.rectTransform.sizeDelta = new Vector2(100, 100);
        img.sprite = Sprite.Create(new Texture2D(64, 64, TextureFormat.ARGB32, false), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        img.shape = ImageShape.Round;
        img.numEdge = 6;
        EngineLoop.Frame();
        var mesh = img.canvasRenderer.mesh;
        // With numEdge 6 the mesh has 14 vertices and 18 triangle indices, which is six triangles.
        Assert.Equal(14, mesh.vertices.Length);
        Assert.Equal(18, mesh.triangles.Length);
        var center = img.rectTransform.rect.center;
        // Every even-index vertex must lie 50 units from the rect center, to three decimal places.
        for (int i = 0; i < mesh.vertices.Length; i += 2)
            Assert.Equal(50f, Vector2.Distance(mesh.vertices[i], center), 3);
        // Clearing the sprite and running one more frame must leave the renderer with an empty
        // mesh.
        img.sprite = null;
        EngineLoop.Frame();
        Assert.Empty(img.canvasRenderer.mesh.vertices);
        Object.DestroyImmediate(go);
    }

    [Fact]
    public void Icon_tag_rect_is_the_extent_of_its_glyph_quad()
    {
        var vh = new VertexHelper();
        foreach (var p in new[] { new Vector3(10, 20), new Vector3(10, 36), new Vector3(26, 36), new Vector3(26, 20) })
            vh.AddVert(p, Color.white, Vector2.one);
        // ReadQuad reads the quad that starts at vertex 0 and returns its extent, so width and
        // height 16 come from the 10 to 26 and 20 to 36 spans.
        Assert.True(game.ui.HtmlPosition.ReadQuad(0, default, vh, out var rect));
        Assert.Equal(new Rect(10, 16, 16, 16), rect);
    }

    // The language table as the game reads it from its cache: a word, two sprites and a sound.
    static void ReadLanguage()
    {
        var w = new ByteWriter();
        // The table has three sections, each a count followed by key and value strings: one word,
        // two sprites and one sound.
        w.WriteInt(1); w.WriteString("hello"); w.WriteString("Hello");
        w.WriteInt(2); w.WriteString("flag"); w.WriteString("ui/flag_en.png"); w.WriteString("map"); w.WriteString("ui/map_en.asset");
        w.WriteInt(1); w.WriteString("hi"); w.WriteString("audio/hi_en.ogg");
        w.Compress();
        var bytes = w.ToBuffer();
        // The hash is the MD5 of the written bytes, and the cache file is named by the asset path
        // plus that hash; Read must then report the asset available.
        var asset = new Asset_Lang { lang = "en", file = "Assets/Res/Lang/en/data.bytes", storge = AssetStorge.Persist, hashCode = HashCode.Parse(FileHash.ComputeMD5(bytes)) };
        FileTools.WriteFile($"{FileTools.persistentCachePath}/{asset.file}.{asset.hashCode}", bytes);
        asset.Read();
        Assert.True(asset.available);
    }

    [Fact]
    public void Language_table_read_from_cache_serves_words_sprites_and_audio()
    {
        Engine.Start();
        ReadLanguage();
        Assert.Equal("Hello", XLang.GetWord("hello"));
        // An unknown key comes back unchanged.
        Assert.Equal("missing", XLang.GetWord("missing"));
        Assert.True(XLang.FindSprite("flag", out var sprite));
        Assert.Equal("ui/flag_en.png", sprite);
        Assert.True(XLang.FindAudio("hi", out var audio));
        Assert.Equal("audio/hi_en.ogg", audio);
    }

    [Fact]
    public void Localized_oversize_image_loads_the_oversize_sprite_of_its_key_from_the_catalog()
    {
        UiWorld.Ready();
        ReadLanguage();
        var map = ScriptableObject.CreateInstance<mono.ui.OversizeSprite>();
        // The catalog entry and bundle content make ui/map_en.asset, the path the language table
        // gives for map, loadable.
        AssetDB.instance.Add(AssetType.UnityAsset, new Asset_UnityAsset { file = "ui/map_en.asset", bundleName = "ui/views.ab" });
        AssetBundle.AddContent("ui/map_en.asset", map);
        var go = new GameObject("map", typeof(RectTransform));
        var image = go.AddComponent<mono.ui.OversizeImage>();
        // SetValue takes the language key, which the table from ReadLanguage maps to
        // ui/map_en.asset.
        go.AddComponent<mono.ui.LangOversizeImage>().SetValue("map");
        // Frames run until the image has a sprites value; the object is destroyed before the
        // assert, so a failed check still cleans up.
        Engine.FramesUntil(() => image.sprites);
        Object.DestroyImmediate(go);
        Assert.Same(map, image.sprites);
    }

    [Fact]
    public void Movie_clip_shows_its_sprite_collection_frame_by_frame_and_completes_after_its_loops()
    {
        Engine.Start();
        var frames = ScriptableObject.CreateInstance<mono.ui.SpriteCollection>();
        frames.frameRate = 10;
        frames.sprites = new[] { "a", "b", "c" }.Select(n => new SpriteInfo { sprite = new Sprite { name = n } }).ToArray();
        var go = new GameObject("clip", typeof(RectTransform));
        // The object stays inactive while the image, clip and listener are added, and it is
        // activated only just before Play.
        go.SetActive(false);
        var img = go.AddComponent<Image>();
        var clip = go.AddComponent<mono.ui.PMovieClip>();
        clip.asset = frames;
        clip.maxLoops = 1;
        var shown = new List<string>();
        var events = new List<MovieEvent>();
        clip.AddListener(events.Add);
        go.SetActive(true);
        clip.Play();
        Engine.FramesUntil(() =>
        {
            // A name is recorded only when it differs from the last one, so each shown frame
            // appears once; the wait ends when the clip deactivates its object.
            if (shown.Count == 0 || shown[^1] != img.sprite.name) shown.Add(img.sprite.name);
            return !go.activeSelf;
        });
        Object.DestroyImmediate(go);
        Assert.Equal(new[] { "a", "b", "c" }, shown);
        // One loop over the three frames raises Loop and then Complete.
        Assert.Equal(new[] { MovieEvent.Loop, MovieEvent.Complete }, events);
    }

    [Fact]
    public void Animation_process_ends_once_the_played_clip_is_done_when_other_clips_are_held()
    {
        Engine.Start();
        var go = new GameObject("anim");
        var anim = go.AddComponent<Animation>();
        var intro = new AnimationClip { name = "intro", length = 0.05f };
        var idle = new AnimationClip { name = "idle", length = 0.05f };
        anim.AddClip(intro, intro.name);
        anim.AddClip(idle, idle.name);
        anim.clip = idle;
        var process = pure.utils.animation.AnimationExtentsions.PlayProcess(anim, PlayMode.StopAll);
        // The process is stepped once per frame, and ended is false if it is still running after
        // 2000 frames.
        var ended = Engine.FramesUntil(() => !process.MoveNext(), 2000);
        Object.DestroyImmediate(go);
        Assert.True(ended);
    }

    [Fact]
    public void Pixel_disper_image_retiles_when_its_tile_size_changes_after_the_first_build()
    {
        Engine.Start();
        var root = new GameObject("canvas", typeof(RectTransform));
        root.AddComponent<Canvas>();
        var go = new GameObject("disper", typeof(RectTransform));
        go.transform.SetParent(root.transform, false);
        var img = go.AddComponent<mono.ui.PixelDisperImage>();
        img.rectTransform.sizeDelta = new Vector2(64, 64);
        img.pixels = new Vector2(16, 16);
        img.sprite = Sprite.Create(new Texture2D(64, 64, TextureFormat.ARGB32, false), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        EngineLoop.Frame();
        // A 64-unit image with 16-unit tiles is 4 by 4 tiles of four vertices each, which makes 64
        // vertices.
        Assert.Equal(16 * 4, img.canvasRenderer.mesh.vertices.Length);
        img.pixels = new Vector2(32, 32);
        // Marking the vertices dirty makes the next frame rebuild with 32-unit tiles: 2 by 2
        // tiles, which makes 16 vertices.
        img.SetVerticesDirty();
        EngineLoop.Frame();
        var count = img.canvasRenderer.mesh.vertices.Length;
        Object.DestroyImmediate(root);
        Assert.Equal(4 * 4, count);
    }

    [Fact]
    public void Blend_mode_renders_with_its_own_material_and_leaves_the_shared_one_as_it_was()
    {
        Engine.Start();
        var shared = new Material(Shader.Find("UI/Default"));
        var go = new GameObject("blend", typeof(RectTransform));
        var img = go.AddComponent<mono.ui.PPolyImage>();
        img.material = shared;
        var blend = go.AddComponent<mono.ui.PImageBlendMode>();
        blend.renderQueue = 3100;
        // With the blend mode attached, materialForRendering must be a separate material carrying
        // renderQueue 3100, while the shared one keeps queue 2000 and its shader.
        var rendered = img.materialForRendering;
        Assert.NotSame(shared, rendered);
        Assert.Equal(3100, rendered.renderQueue);
        Assert.Equal(2000, shared.renderQueue);
        Assert.Equal("UI/Default", shared.shader.name);
        Object.DestroyImmediate(go);
    }
}
