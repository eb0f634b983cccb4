/*
 * Avatar tests register part prefabs in AssetDB and the test AssetBundle content under guid
 * HashCode(97, id). One test runs AvatarCombiner over a body with two parts whose material
 * textures differ in size and expects one mesh on one atlas material. The other drives an
 * AvatarImage3D panel with a one-frame bundle runner swapped into Req_AssetBundle.runnerFactory,
 * so one part is still loading when a longer part list arrives.
 */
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
        // One triangle per part, so each part adds 3 vertices. The first vertex has uv (u, u) so
        // its remapped place can be checked.
        info.mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, uv = new[] { new Vector2(u, u), Vector2.right, Vector2.up }, triangles = new[] { 0, 1, 2 } };
        info.materials = new[] { mat };
        var file = $"Assets/Res/Avatar/part{id}.prefab";
        AssetDB.instance.Add(AssetType.Prefab, new Asset_Prefab { file = file, bundleName = "ui/views.ab", guid = new HashCode(97, (ulong)id) });
        AssetBundle.AddContent(file, go);
        // index and bone both take the part id, so the two parts differ in every slot field.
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
        // The body stays inactive and carries only an empty SkinnedMeshRenderer for the parts to
        // merge into.
        body.SetActive(false);
        new GameObject("smr").AddComponent<SkinnedMeshRenderer>().transform.SetParent(body.transform, false);
        var combiner = new AvatarCombiner(root.transform);
        combiner.ChangeModel(body);
        Assert.True(combiner.ChangeAuxilary(1, Part(9701, Mat(256), 0.5f)));
        Assert.True(combiner.ChangeAuxilary(2, Part(9702, Mat(128), 0.5f)));
        var draw = combiner.DrawModel();
        // DrawModel is an enumerator, stepped once per frame until it ends.
        Assert.True(Engine.FramesUntil(() => !draw.MoveNext()));
        var smr = combiner.model.GetComponentInChildren<SkinnedMeshRenderer>();
        Assert.True(combiner.success);
        // Two parts of 3 vertices each give 6 vertices.
        Assert.Equal(6, smr.sharedMesh.vertexCount);
        Assert.Single(smr.sharedMaterials);
        var uv = smr.sharedMesh.uv;
        // uv[0] and uv[3] are the first vertices of the two parts, both given (0.5, 0.5). After
        // packing onto one atlas they must land in different places and stay below 1.
        Assert.NotEqual(uv[0], uv[3]);
        Assert.True(uv[0].x < 1 && uv[3].x < 1);
    }

    // A bundle read that takes one frame, as a real read from disk does.
    class OneFrameBundle : pure.net.ILoadRunner
    {
        public pure.net.Req_AssetBundle req;
        /// <summary>
        /// Yields once, so the request completes on the next frame rather than at once.
        /// </summary>
        public System.Collections.IEnumerator Start() { yield return null; req.OnComplete(AssetBundle.LoadFromFile(req.url)); }
        public bool error => false;
        public bool fatal => true;
        public long byteLoaded => 0;
        public long byteTotal => 0;
        public void Dispose() { }
    }

    [Fact]
    public void Avatar_image_given_a_new_part_while_a_part_loads_builds_again_without_error()
    {
        UiWorld.Ready();
        var body = new GameObject("body");
        body.transform.SetParent(UiWorld.templates.transform, false);
        new GameObject("smr").AddComponent<SkinnedMeshRenderer>().transform.SetParent(body.transform, false);
        AssetDB.instance.Add(AssetType.Prefab, new Asset_Prefab { file = "Assets/Res/Avatar/body9710.prefab", bundleName = "ui/views.ab", guid = new HashCode(97, 9710) });
        AssetBundle.AddContent("Assets/Res/Avatar/body9710.prefab", body);
        var main = new RenderSlot { display = (int)RenderDisplay.DisplayMain, prefab = new HashCode(97, 9710) };
        var (a, b) = (Part(9711, Mat(64), 0.5f), Part(9712, Mat(64), 0.5f));
        (a.display, b.display) = ((int)RenderDisplay.DisplayAux, (int)RenderDisplay.DisplayAux);
        var bundle = new Asset_Bundle { file = "ui/part9711.ab", storge = AssetStorge.Stream };
        AssetDB.instance.Add(AssetType.Bundle, bundle);
        // A one-byte file is written at the bundle's URL so that LoadFromFile has a file to open.
        System.IO.File.WriteAllBytes(bundle.fileURL, new byte[] { 1 });
        ((Asset_Prefab)AssetDB.instance.SelectOne(AssetType.Prefab, "Assets/Res/Avatar/part9711.prefab")).bundleName = bundle.file;
        var env = UiWorld.Child(UiWorld.templates, "space_avatar");
        UiWorld.Child(env, "camera", typeof(Camera));
        var panel = new GameObject("avatar_panel", typeof(RectTransform));
        panel.SetActive(false);
        var canvas = panel.AddComponent<mono.ui.Canvas3D>();
        (canvas.enviorment, canvas.material) = (env, new Material((Shader)null));
        canvas.image = UiWorld.Child(panel, "image", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
        var image = UiWorld.Child(panel, "avatar", typeof(mono.ui.AvatarImage3D)).GetComponent<mono.ui.AvatarImage3D>();
        image.parts = new[] { new game.ui.AvatarImage3D_Dll.AvatarPart { name = "body", type = RendererType.Complex } };
        panel.SetActive(true);
        // The factory is global, so the old one is kept and restored in finally even if an assert
        // throws.
        var factory = pure.net.Req_AssetBundle.runnerFactory;
        pure.net.Req_AssetBundle.runnerFactory = r => new OneFrameBundle { req = r };
        try
        {
            // The body loads at once; part a waits a frame for its bundle, and b comes in meanwhile.
            image.ChangeRenderer(new[] { main, a });
            // A child under the root shows that the body has been built while part a is still
            // waiting.
            Assert.True(Engine.FramesUntil(() => image.rootTransform.childCount > 0));
            image.ChangeRenderer(new[] { main, a, b });
            var smr = image.rootTransform.GetComponentInChildren<SkinnedMeshRenderer>();
            // 6 vertices means both parts, 3 each, were combined after the rebuild that b started.
            Assert.True(Engine.FramesUntil(() => smr.sharedMesh && smr.sharedMesh.vertexCount == 6));
        }
        finally
        {
            pure.net.Req_AssetBundle.runnerFactory = factory;
            Object.DestroyImmediate(panel);
        }
    }
}
