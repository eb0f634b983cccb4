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
        hero.renderCollection.renderPos = new Vector3(12, 0, 20);
        SceneCenter.followTarget = hero;
        UiWorld.Frames(() => false, 50);
        var rest = setting.transform.position;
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
        var sprite = ScriptableObject.CreateInstance<SegmentSprite>();
        sprite.segment = new Vector2(2, 2);
        sprite.textures = new[] { "iso/0.png", "iso/1.png", "iso/2.png", "iso/3.png" };
        sprite.fullTransparent = new[] { false, false, false, true };
        foreach (var file in sprite.textures)
        {
            AssetDB.instance.Add(AssetType.Texture, new Asset_Texture { file = file, bundleName = "ui/views.ab" });
            AssetBundle.AddContent(file, new Texture2D(512, 512, TextureFormat.ARGB32, false) { name = file });
        }
        var canvas = new GameObject("canvas");
        canvas.SetActive(false);
        var layerGo = new GameObject("layer");
        layerGo.transform.SetParent(canvas.transform, false);
        var layer = layerGo.AddComponent<IsoLayer>();
        layer.texture = sprite;
        layer.material = new Material(Shader.Find("iso"));
        canvas.AddComponent<IsoCanvas>().setting = setting;
        canvas.SetActive(true);
        canvas.GetComponent<IsoCanvas>().OnSceneStart();
        var tiles = layer.container.GetComponentsInChildren<IsoTile>(true);
        UiWorld.Frames(() => tiles.All(t => t.GetComponent<MeshRenderer>().material) && tiles.Count(t => t.GetComponent<MeshRenderer>().material.mainTexture) == 3, 500);
        // Each tile: its grid place, local position, mesh, shown state and the segment it draws.
        var seen = tiles.Select(t => (t.row, t.col, t.transform.localPosition, (bool)t.GetComponent<MeshFilter>().sharedMesh,
            t.GetComponent<MeshRenderer>().enabled, t.GetComponent<MeshRenderer>().material.mainTexture?.name)).ToArray();
        Object.DestroyImmediate(canvas);
        Object.DestroyImmediate(setting.gameObject);
        SceneCenter.followTarget = null;
        Assert.Equal(new[]
        {
            (0, 0, Vector3.zero, true, true, "iso/0.png"),
            (0, 1, new Vector3(512, 0, 0), true, true, "iso/1.png"),
            (1, 0, new Vector3(0, 0, 512), true, true, "iso/2.png"),
            (1, 1, new Vector3(512, 0, 512), true, false, null),
        }, seen);
    }
}
