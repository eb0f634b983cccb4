/*
 * Runs the isometric view pieces against a follow target. Camera builds an orthographic iso camera
 * with its setting and data asset, and Layer builds a 2 by 2 segmented layer under an IsoCanvas
 * whose textures come from the catalog and a bundle. The facts then run frames until tiles load,
 * hide or show again. They check camera shake, tile layout and visibility, fading, a deactivate
 * and reactivate right after the build, and a single-texture scroll. Most facts let the camera
 * settle on a follow target for 50 frames before building anything.
 */
using System.Linq;
using game.cam;
using game.manager;
using mono.cam;
using mono.isometric;
using pure.assetdb;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class IsoTests
{
    // The iso camera as a scene holds it: a camera looking down at its data's slope, with its setting and
    // the setting's data asset.
    static IsoCameraSetting Camera()
    {
        // The object is built inactive, so the camera, setting and data exist before it is
        // enabled; the rotation looks down 3 for every 7 forward.
        var go = new GameObject("iso camera");
        go.SetActive(false);
        go.transform.rotation = Quaternion.LookRotation(new Vector3(0, -3, 7));
        go.AddComponent<UnityEngine.Camera>().orthographic = true;
        var setting = go.AddComponent<IsoCameraSetting>();
        setting.data = ScriptableObject.CreateInstance<IsoCamData>();
        setting.data.elaticity = 100;
        go.SetActive(true);
        return setting;
    }

    [Fact]
    public void Iso_camera_following_an_entity_applies_a_shake_and_settles_when_it_ends()
    {
        UiWorld.Ready();
        var setting = Camera();
        var cam = setting.GetComponent<UnityEngine.Camera>();
        // The camera follows where the entity's renderer draws it.
        var hero = new game.ai.entity.CharacterEntity { id = 9601 };
        // Only the render position is set, and the camera is expected to follow it to x 12.
        hero.renderCollection.renderPos = new Vector3(12, 0, 20);
        SceneCenter.followTarget = hero;
        // Fifty frames with no stop condition let the camera settle.
        UiWorld.Frames(() => false, 50);
        var rest = setting.transform.position;
        // While held, the shake adds 0.5 along x and sets the orthographic size to 5.5; after
        // removal the position must return to rest and the size to 5.
        var shake = new CameraShakeCeoff { offset = new Vector3(0.5f, 0, 0), size = 5.5f };
        setting.shaker.Add(shake);
        UiWorld.Frames(() => false, 50);
        var shaken = setting.transform.position;
        var shakenSize = cam.orthographicSize;
        setting.shaker.Remove(shake);
        UiWorld.Frames(() => false, 50);
        var settled = setting.transform.position;
        SceneCenter.followTarget = null;
        Object.DestroyImmediate(setting.gameObject);
        Assert.Equal(12f, rest.x, 3);
        Assert.Equal(rest + new Vector3(0.5f, 0, 0), shaken);
        Assert.Equal(5.5f, shakenSize);
        Assert.Equal(rest, settled);
        Assert.Equal(5f, cam.orthographicSize);
    }

    [Fact]
    public void Iso_layer_under_its_canvas_builds_a_tile_per_segment_and_shows_all_but_the_fully_transparent_one()
    {
        UiWorld.Ready();
        var setting = Camera();
        SceneCenter.followTarget = new CameraTests.Target { position = new Vector3(12, 0, 20) };
        UiWorld.Frames(() => false, 50);
        var canvas = new GameObject("canvas");
        var layer = Layer(canvas, setting, "iso");
        var tiles = layer.container.GetComponentsInChildren<IsoTile>(true);
        // Waits up to 500 frames until every tile has a material and the three non-transparent
        // tiles have a texture.
        UiWorld.Frames(() => tiles.All(t => t.GetComponent<MeshRenderer>().material) && tiles.Count(t => t.GetComponent<MeshRenderer>().material.mainTexture) == 3, 500);
        // Each tile: its grid place, local position, mesh, shown state and the segment it draws.
        var seen = tiles.Select(t => (t.row, t.col, t.transform.localPosition, (bool)t.GetComponent<MeshFilter>().sharedMesh,
            t.GetComponent<MeshRenderer>().enabled, t.GetComponent<MeshRenderer>().material.mainTexture?.name)).ToArray();
        Object.DestroyImmediate(canvas);
        Object.DestroyImmediate(setting.gameObject);
        SceneCenter.followTarget = null;
        // Tiles lie 512 apart, with columns along x and rows along z; the transparent fourth tile
        // has a mesh but no texture, and its renderer is disabled.
        Assert.Equal(new[]
        {
            (0, 0, Vector3.zero, true, true, "iso/0.png"),
            (0, 1, new Vector3(512, 0, 0), true, true, "iso/1.png"),
            (1, 0, new Vector3(0, 0, 512), true, true, "iso/2.png"),
            (1, 1, new Vector3(512, 0, 512), true, false, null),
        }, seen);
    }

    // A 2 by 2 iso layer under the (inactive) canvas, its last segment fully transparent; the
    // canvas is then started.
    static IsoLayer Layer(GameObject canvas, IsoCameraSetting setting, string dir)
    {
        var sprite = ScriptableObject.CreateInstance<SegmentSprite>();
        sprite.segment = new Vector2(2, 2);
        // Textures go in row-major order, so index 3 is row 1, column 1, the tile marked fully
        // transparent.
        sprite.textures = new[] { dir + "/0.png", dir + "/1.png", dir + "/2.png", dir + "/3.png" };
        sprite.fullTransparent = new[] { false, false, false, true };
        foreach (var file in sprite.textures)
        {
            // Each texture is registered in the catalog and served from the bundle as a 512 square
            // named by its path, which the tile check reads back.
            AssetDB.instance.Add(AssetType.Texture, new Asset_Texture { file = file, bundleName = "ui/views.ab" });
            AssetBundle.AddContent(file, new Texture2D(512, 512, TextureFormat.ARGB32, false) { name = file });
        }
        // The canvas is inactive while the layer and IsoCanvas are added, then activated and
        // started as a scene object.
        canvas.SetActive(false);
        var layerGo = new GameObject("layer");
        layerGo.transform.SetParent(canvas.transform, false);
        var layer = layerGo.AddComponent<IsoLayer>();
        layer.texture = sprite;
        layer.material = new Material(Shader.Find("iso"));
        canvas.AddComponent<IsoCanvas>().setting = setting;
        canvas.SetActive(true);
        canvas.GetComponent<IsoCanvas>().OnSceneStart();
        return layer;
    }

    [Fact]
    public void Iso_layer_faded_out_and_back_in_while_the_camera_stays_hides_its_tiles_and_shows_them_again()
    {
        UiWorld.Ready();
        var setting = Camera();
        SceneCenter.followTarget = new CameraTests.Target { position = new Vector3(12, 0, 20) };
        UiWorld.Frames(() => false, 50);
        var canvas = new GameObject("canvas");
        canvas.SetActive(false);
        // The scene's ticker drives the canvas, which passes the render area to the layer each tick.
        canvas.AddComponent<mono.scene.SceneTicker>();
        var layer = Layer(canvas, setting, "iso/fade");
        // Only the three drawable tiles are watched.
        var shown = layer.container.GetComponentsInChildren<IsoTile>(true).Where(t => !t.fullTransparent).ToArray();
        var loaded = UiWorld.Frames(() => shown.All(t => t.GetComponent<MeshRenderer>().enabled), 500);
        // The camera does not move: only the layer's alpha goes to zero and back.
        layer.color = new Color(1, 1, 1, 0);
        // Each wait is capped at 500 frames and reports whether its condition was met.
        var hidden = UiWorld.Frames(() => shown.All(t => !t.GetComponent<MeshRenderer>().enabled), 500);
        layer.color = Color.white;
        var back = UiWorld.Frames(() => shown.All(t => t.GetComponent<MeshRenderer>().enabled), 500);
        Object.DestroyImmediate(canvas);
        Object.DestroyImmediate(setting.gameObject);
        SceneCenter.followTarget = null;
        Assert.Equal(3, shown.Length);
        Assert.True(loaded);
        Assert.True(hidden);
        Assert.True(back);
    }

    [Fact]
    public void Iso_layer_deactivated_right_after_it_is_built_draws_its_pending_tile_once_active_again()
    {
        UiWorld.Ready();
        var setting = Camera();
        SceneCenter.followTarget = new CameraTests.Target { position = new Vector3(12, 0, 20) };
        UiWorld.Frames(() => false, 50);
        var canvas = new GameObject("canvas");
        var layer = Layer(canvas, setting, "iso/hide");
        // The fully transparent tile is drawn on the next frame only; the map is hidden before it.
        canvas.SetActive(false);
        canvas.SetActive(true);
        var empty = layer.container.GetComponentsInChildren<IsoTile>(true).Single(t => t.fullTransparent);
        // The wait ends once the transparent tile has its material while its renderer stays
        // disabled.
        var drawn = UiWorld.Frames(() => empty.GetComponent<MeshRenderer>().material && !empty.GetComponent<MeshRenderer>().enabled, 500);
        Object.DestroyImmediate(canvas);
        Object.DestroyImmediate(setting.gameObject);
        SceneCenter.followTarget = null;
        Assert.True(drawn);
    }

    [Fact]
    public void Iso_scroll_started_under_its_canvas_draws_with_its_segment_texture()
    {
        UiWorld.Ready();
        var setting = Camera();
        var sprite = ScriptableObject.CreateInstance<SegmentSprite>();
        // A single 512 by 512 segment, so the scroll draws one texture.
        sprite.width = sprite.height = 512;
        sprite.textures = new[] { "iso/scroll/0.png" };
        var tex = new Texture2D(512, 512, TextureFormat.ARGB32, false) { name = "iso/scroll/0.png" };
        AssetDB.instance.Add(AssetType.Texture, new Asset_Texture { file = "iso/scroll/0.png", bundleName = "ui/views.ab" });
        AssetBundle.AddContent("iso/scroll/0.png", tex);
        var canvas = new GameObject("canvas");
        canvas.SetActive(false);
        var scrollGo = new GameObject("scroll", typeof(MeshFilter), typeof(MeshRenderer));
        scrollGo.transform.SetParent(canvas.transform, false);
        var scroll = scrollGo.AddComponent<IsoScroll>();
        scroll.texture = sprite;
        scroll.material = new Material(Shader.Find("iso"));
        canvas.AddComponent<IsoCanvas>().setting = setting;
        canvas.SetActive(true);
        canvas.GetComponent<IsoCanvas>().OnSceneStart();
        // The texture is read right after OnSceneStart with no frames run, so it must already be
        // in place.
        var shown = scrollGo.GetComponent<MeshRenderer>().material.mainTexture;
        Object.DestroyImmediate(canvas);
        Object.DestroyImmediate(setting.gameObject);
        Assert.Same(tex, shown);
    }
}
