using pure.assetdb;
using pure.lang;
using pure.refactor.serialize;
using pure.ui;
using pure.utils.fileTools;
using UnityEngine;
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
        img.rectTransform.sizeDelta = new Vector2(100, 100);
        img.sprite = Sprite.Create(new Texture2D(64, 64, TextureFormat.ARGB32, false), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        img.shape = ImageShape.Round;
        img.numEdge = 6;
        EngineLoop.Frame();
        var mesh = img.canvasRenderer.mesh;
        Assert.Equal(14, mesh.vertices.Length);
        Assert.Equal(18, mesh.triangles.Length);
        var center = img.rectTransform.rect.center;
        for (int i = 0; i < mesh.vertices.Length; i += 2)
            Assert.Equal(50f, Vector2.Distance(mesh.vertices[i], center), 3);
        img.sprite = null;
        EngineLoop.Frame();
        Assert.Empty(img.canvasRenderer.mesh.vertices);
        Object.DestroyImmediate(go);
    }

    [Fact]
    public void Language_table_read_from_cache_serves_words_sprites_and_audio()
    {
        Engine.Start();
        var w = new ByteWriter();
        w.WriteInt(1); w.WriteString("hello"); w.WriteString("Hello");
        w.WriteInt(1); w.WriteString("flag"); w.WriteString("ui/flag_en.png");
        w.WriteInt(1); w.WriteString("hi"); w.WriteString("audio/hi_en.ogg");
        w.Compress();
        var bytes = w.ToBuffer();
        var asset = new Asset_Lang { lang = "en", file = "Assets/Res/Lang/en/data.bytes", storge = AssetStorge.Persist, hashCode = HashCode.Parse(FileHash.ComputeMD5(bytes)) };
        FileTools.WriteFile($"{FileTools.persistentCachePath}/{asset.file}.{asset.hashCode}", bytes);
        asset.Read();
        Assert.True(asset.available);
        Assert.Equal("Hello", XLang.GetWord("hello"));
        Assert.Equal("missing", XLang.GetWord("missing"));
        Assert.True(XLang.FindSprite("flag", out var sprite));
        Assert.Equal("ui/flag_en.png", sprite);
        Assert.True(XLang.FindAudio("hi", out var audio));
        Assert.Equal("audio/hi_en.ogg", audio);
    }
}
