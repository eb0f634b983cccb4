/*
 * Rebuilds a layer's tile mesh into a finer grid of cells and fills tile materials with the
 * parameters of a masked dispersal effect. The sibling IsoLayer_Dll calls ModifyMesh once when it
 * builds its shared mesh, and ModifyMaterial for each tile it creates or re-materials; both read
 * sizes from the layer's segmented texture. Afterwards, SetRatio or animated property changes push
 * a gradient-sampled color and the ratio to every tile's current material through the layer's
 * Foreach. The four list fields are reused scratch buffers, cleared at the start of each mesh
 * build.
 */
using System;
using System.Collections.Generic;
using pure.utils.material;
using UnityEngine;
using UnityEngine.Rendering;

namespace game.mono.isometric {
public abstract class IsoDisper_Dll : MonoBehaviour, IIsoLayerMeshModifier, IIsoLayerMaterialModifier {
    /// <summary>
    /// Insets channel-0 UVs from both edges, so each tile's UVs span 0.002 to 0.998 rather than 0
    /// to 1.
    /// </summary>
    const float UV_BIAS = 0.002f;

    public Texture2D mask;
    public Texture2D gradient;
    /// <summary>
    /// Size of one grid cell in texture pixels on each axis. ModifyMesh truncates it to int, and a
    /// zero on either axis leaves the mesh unchanged.
    /// </summary>
    public Vector2 pixels = new Vector2(8, 8);
    public Vector2 distance = new Vector2(300, 0);

    public BlendMode src = BlendMode.SrcAlpha;
    public BlendMode dst = BlendMode.OneMinusSrcAlpha;
    public CompareFunction ztest = CompareFunction.LessEqual;
    /// <summary>
    /// Position sampled in the colors gradient and the value sent to the shader's Ratio. Change it
    /// through SetRatio so that the tile materials are refreshed.
    /// </summary>
    [Range(0, 1)]
    public float ratio;

    private readonly List<Vector3> _vertices = new List<Vector3>();
    private readonly List<Vector2> _uvs0 = new List<Vector2>();
    private readonly List<Vector2> _uvs1 = new List<Vector2>();
    private readonly List<int> _indices = new List<int>();

    public Gradient colors = new Gradient();

    private IsoLayer_Dll _layer;
    /// <summary>
    /// Finds the IsoLayer_Dll on the same GameObject on first use and caches it. Unity's overloaded
    /// bool test also makes it look the component up again after the cached one is destroyed.
    /// </summary>
    private IsoLayer_Dll isolayer {
        get {
            if (!_layer) _layer = GetComponent<IsoLayer_Dll>();
            return _layer;
        }
    }

    /// <summary>
    /// Replaces the incoming mesh's data in place with xseg by yseg independent quads on the XZ
    /// plane, covering segW by segH units. Each quad has four unshared vertices, so each cell can
    /// carry its own channel-1 value.
    /// </summary>
    public Mesh ModifyMesh(Mesh mesh) {
        var tex = isolayer.texture;
        var xcount = (int) pixels.x;
        var ycount = (int) pixels.y;
        if (ycount == 0 || xcount == 0) return mesh;

        // Uses integer division: segW 256 with pixels.x 8 gives 32 cells, and segW 250 gives 31.
        // The grid still spans the full width because interval_pos becomes 250/31, about 8.06
        // units per cell.
        var xseg = tex.segW / xcount;
        var yseg = tex.segH / ycount;
        // A cell adds four vertices, so at most 16000 cells means at most 64000 vertices, which
        // fits 16-bit mesh indices. Above that, the code logs an error and returns the mesh
        // unchanged.
        if (Mathf.Ceil(xseg*yseg) > 16000) {
            Debug.LogError($"mesh overside :{xseg*yseg}");
            return mesh;
        }
        _vertices.Clear();
        _uvs0.Clear();
        _uvs1.Clear();
        _indices.Clear();

        // Both rects are stored as (minX, minY, maxX, maxY). uv_pos is in mesh units and uv_uvs is
        // in inset tile UVs.
        Vector4 uv_pos = new Vector4(0, 0, tex.segW, tex.segH);
        Vector4 uv_uvs = new Vector4(UV_BIAS, UV_BIAS, 1 - UV_BIAS, 1 - UV_BIAS);

        // Gives the step per cell. With segW 256 and xseg 32, each cell is 8 units wide and
        // 0.996/32 ≈ 0.031125 wide in UV.
        Vector2 interval_pos = new Vector2((uv_pos.z - uv_pos.x) / xseg, (uv_pos.w - uv_pos.y) / yseg);
        Vector2 interval_uv = new Vector2((uv_uvs.z - uv_uvs.x) / xseg, (uv_uvs.w - uv_uvs.y) / yseg);

        // Cell offset expressed as a fraction of the whole multi-tile texture. With segX 4 and
        // xseg 32 the step is 1/128, so channel-1 values run from 0 to 31/128 within one tile.
        Vector2 interval = new Vector2(1f / xseg / tex.segX, 1f / yseg / tex.segY);

        for (var l = 0; l < yseg; l++) {
            for (var k = 0; k < xseg; k++) {
                var point_left = new Vector2(uv_pos.x + interval_pos.x * k, uv_pos.y + interval_pos.y * l);
                var point_right = new Vector2(uv_pos.x + interval_pos.x * (k + 1), uv_pos.y + interval_pos.y * (l + 1));

                //uv channel0 - block location in mega texture
                var block_left = new Vector2(uv_uvs.x + interval_uv.x * k, uv_uvs.y + interval_uv.y * l);
                var block_right = new Vector2(uv_uvs.x + interval_uv.x * (k + 1), uv_uvs.y + interval_uv.y * (l + 1));

                // The corners go around the cell in the order (min,min), (min,max), (max,max),
                // (max,min), which the two triangles 0,1,2 and 2,3,0 below rely on.
                _vertices.Add(new Vector3(point_left.x, 0, point_left.y));
                _uvs0.Add(new Vector2(block_left.x, block_left.y));

                _vertices.Add(new Vector3(point_left.x, 0, point_right.y));
                _uvs0.Add(new Vector2(block_left.x, block_right.y));

                _vertices.Add(new Vector3(point_right.x, 0, point_right.y));
                _uvs0.Add(new Vector2(block_right.x, block_right.y));

                _vertices.Add(new Vector3(point_right.x, 0, point_left.y));
                _uvs0.Add(new Vector2(block_right.x, block_left.y));

                //uv channel1 - grids location in block
                var grid = new Vector2(interval.x * k, interval.y * l);
                // All four corners get the cell's minimum-corner offset, so the value stays
                // constant across the cell when interpolated.
                _uvs1.Add(grid);
                _uvs1.Add(grid);
                _uvs1.Add(grid);
                _uvs1.Add(grid);

                // Index of the cell's first vertex, because cells are appended row by row with
                // four vertices each. For example, l=1, k=2 and xseg=32 give (32+2)*4 = 136.
                var pre = (l * xseg + k) * 4;
                _indices.Add(pre + 0);
                _indices.Add(pre + 1);
                _indices.Add(pre + 2);

                _indices.Add(pre + 2);
                _indices.Add(pre + 3);
                _indices.Add(pre + 0);
            }
        }

        // Clearing first drops the old index buffer. Otherwise, assigning fewer vertices than old
        // triangles reference would be rejected by the Mesh.
        mesh.Clear();
        mesh.SetVertices(_vertices);
        mesh.SetUVs(0, _uvs0);
        mesh.SetUVs(1, _uvs1);
        mesh.SetIndices(_indices.ToArray(), MeshTopology.Triangles, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.RecalculateTangents();
        return mesh;
    }

    /// <summary>
    /// Applies the settings shared by all tiles. The render queue is the transparent value of
    /// whichever queue pair the layer currently reports, basic or replace, depending on its
    /// selected shader.
    /// </summary>
    private void modify_material(Material material) {
        material.SetTexture(ShaderProperty.DisperMask, mask);
        material.SetTexture(ShaderProperty.DisperGradient, gradient);
        material.SetVector(ShaderProperty.DisperDistance, distance);
        material.EnableKeyword("LAYER_DISPER");
        material.renderQueue = isolayer.GetRenderQueue().transparent;

        material.SetInt(ShaderProperty.ZTest, (int) ztest);
        material.SetInt(ShaderProperty.Source, (int) src);
        material.SetInt(ShaderProperty.Dest, (int) dst);
    }

    public Material ModifyMaterial(IsoTile_Dll tile, Material material) {
        var tex = isolayer.texture;

        // One tile's share of the texture. For segX 4, segY 2 and a tile at col 3, row 1, the
        // offset becomes (0.75, 0.5, 0.25, 0.5).
        var block = new Vector2(1f / tex.segX, 1f / tex.segY);
        var offset = new Vector4(tile.col * block.x, tile.row * block.y, block.x, block.y);

        material.SetVector(ShaderProperty.DisperTile, offset);
        modify_material(material);
        set_ratio(material);
        return material;
    }

    /// <summary>
    /// Changes of 0.0001 or less are ignored, so tiny updates don't touch every tile material.
    /// </summary>
    public void SetRatio(float v) {
        if (Math.Abs(v - ratio) <= 0.0001f) return;
        ratio = v;
        call_update();
    }

    /// <summary>
    /// Unity sends this after an animation writes serialized fields. An animated ratio bypasses
    /// SetRatio, so this is the path that still reaches the materials.
    /// </summary>
    protected void OnDidApplyAnimationProperties() => call_update();

    private void call_update() => isolayer.Foreach(iter_tile);

    private void iter_tile(IsoTile_Dll tile) {
        // Tiles without a material are skipped.
        var mat = tile.GetMaterial();
        if (!mat)
            return;
        set_ratio(mat);
    }

    private void set_ratio(Material material) {
        // The gradient color at ratio is multiplied component-wise by the layer color. For
        // example, gradient (1,1,1,0.5) with layer color (1,0,0,1) gives (1,0,0,0.5).
        var vert = colors.Evaluate(ratio);
        vert *= isolayer.color;
        material.SetColor(ShaderProperty.Color, vert);
        material.SetFloat(ShaderProperty.Ratio, ratio);
    }
}
}
