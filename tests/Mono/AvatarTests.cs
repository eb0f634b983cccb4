using game.ai.entity;
using pure.assetdb;
using pure.utils.material;
using UnityEngine;
using Xunit;
using HashCode = pure.utils.mathTools.HashCode;

[Collection("engine")]
public class AvatarTests
{
    // A part prefab as the art pipeline makes it: an AvatarInfo with its mesh and material, in the catalog under its guid.
    static RenderSlot Part(int id, Material mat, float u)
    {
        var go = new GameObject("part" + id);
        go.transform.SetParent(UiWorld.templates.transform, false);
        var info = go.AddComponent<mono.avatar.AvatarInfo>();
        info.mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, uv = new[] { new Vector2(u, u), Vector2.right, Vector2.up }, triangles = new[] { 0, 1, 2 } };
        info.materials = new[] { mat };
        var file = $"Assets/Res/Avatar/part{id}.prefab";
        AssetDB.instance.Add(AssetType.Prefab, new Asset_Prefab { file = file, bundleName = "ui/views.ab", guid = new HashCode(97, (ulong)id) });
        AssetBundle.AddContent(file, go);
        return new RenderSlot { index = id, bone = id, prefab = new HashCode(97, (ulong)id) };
    }

    static Material Mat(int size)
    {
        var m = new Material(Shader.Find("Pure/Avatar"));
        m.SetTexture(ShaderProperty.MainTex, new Texture2D(size, size, TextureFormat.ARGB32, false));
        return m;
    }

    [Fact]
    public void Avatar_parts_with_two_materials_combine_into_one_mesh_on_one_atlas_material()
    {
        UiWorld.Ready();
        var root = new GameObject("preview");
        var body = new GameObject("body");
        body.SetActive(false);
        new GameObject("smr").AddComponent<SkinnedMeshRenderer>().transform.SetParent(body.transform, false);
        var combiner = new AvatarCombiner(root.transform);
        combiner.ChangeModel(body);
        Assert.True(combiner.ChangeAuxilary(1, Part(9701, Mat(256), 0.5f)));
        Assert.True(combiner.ChangeAuxilary(2, Part(9702, Mat(128), 0.5f)));
        var draw = combiner.DrawModel();
        Assert.True(Engine.FramesUntil(() => !draw.MoveNext()));
        var smr = combiner.model.GetComponentInChildren<SkinnedMeshRenderer>();
        Assert.True(combiner.success);
        Assert.Equal(6, smr.sharedMesh.vertexCount);
        Assert.Single(smr.sharedMaterials);
        var uv = smr.sharedMesh.uv;
        Assert.NotEqual(uv[0], uv[3]);
        Assert.True(uv[0].x < 1 && uv[3].x < 1);
    }
}
