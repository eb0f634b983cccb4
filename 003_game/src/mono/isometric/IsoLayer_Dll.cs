/*
 * Splits a segmented texture into a grid of tile objects and keeps only the tiles near a visible
 * area shown. Initialize resolves the parent canvas and container and rebuilds once while dirty.
 * The rebuild creates one shared mesh, passes it through every IIsoLayerMeshModifier, then creates
 * one tile per texture segment with a material run through every IIsoLayerMaterialModifier, and
 * finally shows visible tiles immediately. Tick repeats only the visibility pass. That pass
 * re-materials tiles when the selected shader changes, pushes a pending color, and, when the
 * covered range changes, hides tiles past a removal margin and shows tiles in the expanded range.
 */
using System;
using System.Collections.Generic;
using game.manager;
using pure.database;
using pure.utils.debug;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace game.mono.isometric {
[ExecuteInEditMode]
public abstract class IsoLayer_Dll : IsoGraphics {
    #region Property

    /// <summary>
    /// Static scratch list shared by all layers; purge_outside empties it in a finally block.
    /// </summary>
    private static readonly List<IsoTile_Dll> h_removes = new List<IsoTile_Dll>();
    private Mesh _mesh;
    private IsoCanvas_Dll _canvas;
    /// <summary>
    /// Starts true and is set again by ensure_canvas. rebuild clears it even when building throws.
    /// </summary>
    private bool _dirty = true;

    [SerializeField]
    private Transform _container;

    private Array2D<IsoTile_Dll> _tiles;
    private Shader _currentShader;
    private readonly HashSet<IsoTile_Dll> _rendering = new HashSet<IsoTile_Dll>();

    /// <summary>
    /// Margin in tiles added around the visible range before tiles are shown.
    /// </summary>
    [Range(0, 5)]
    public int expendGrid = 1;

    /// <summary>
    /// Hide margin: purge_outside widens the shown range by max(1, expendRemoveGrid - expendGrid)
    /// more tiles, so a range shift of one tile doesn't hide tiles that were just shown.
    /// </summary>
    [Range(0, 5)]
    public int expendRemoveGrid = 2;
    /// <summary>
    /// The last unexpanded range. Reset to default when tiles are cleared or the layer is nearly
    /// invisible, which forces the next pass to redo visibility.
    /// </summary>
    private IntRange _range;

    #endregion Property

    #region Method

    protected abstract IsoTile_Dll CreateBlock(int row, int col);

    public Transform container => _container;

    #endregion Method

    #region BasicFunction

    private void ensure_canvas() {
        if (!_canvas)
            _canvas = GetComponentInParent<IsoCanvas_Dll>();
        // Creates the tile parent as a child of this layer when none is serialized.
        if (!_container) {
            _container = new GameObject("__LAYER_CONTAINER__").transform;
            _container.SetParent(transform, false);
        }
        if (!material)
            Debug.LogError($"IsoLayer {gameObject.scene.name}.{name} material lost");
        // Records the template shader, so GetRenderQueue reports the basic pair until a different
        // shader is selected.
        _currentShader = material.shader;
        _dirty = true;
    }

    /// <summary>
    /// ensure_canvas must run first because rebuild uses _canvas for scaling and the container for
    /// tiles. Passing true makes newly shown tiles start rendering at once.
    /// </summary>
    protected internal override void Initialize(Rect rect) {
        ensure_canvas();
        rebuild();
        update_renderer(rect, true);
    }

    protected internal override void Tick(Rect area) => update_renderer(area, false);

    public void Foreach(Action<IsoTile_Dll> call) {
        if (_tiles == null)
            return;
        foreach (var tile in _tiles) call(tile);
    }

    #endregion BasicFunction

    #region Rebuild

    private void rebuild() {
        if (!_dirty) return;
        if (_canvas) {
            // With pixelPerUnits 100, x and z scale to 0.01 while y stays 1, so mesh sizes in
            // texture pixels become world units.
            var localScale = Vector3.one / _canvas.pixelPerUnits;
            localScale.y = 1;
            transform.localScale = localScale;
        }

        try {
            create_mesh();
            build_blocks();
        }
        finally {
            _dirty = false;
        }
    }

    private void create_mesh() {
        if (_mesh) DestroyImmediate(_mesh);
        if (!texture) {
            GlobalLogger.Error($"{gameObject.scene.name}.{gameObject.name} texture lost");
            return;
        }
        // Tile mesh sized segW by segH, with 8 by 8 subdivisions and a 0.002 UV inset.
        _mesh = QuadGenerator.Generate(texture.segW, texture.segH, 8, 8, 0.002f);

        using (var mods = new RecycleListVO<IIsoLayerMeshModifier>()) {
            var list = mods.list;
            GetComponents(list);
            var mesh = _mesh;
            // Every modifier receives the originally generated mesh, and _mesh ends up as the last
            // modifier's return value.
            for (var i = 0; i < list.Count; i++) {
                _mesh = list[i].ModifyMesh(mesh);
            }
        }
    }

    /// <summary>
    /// Runs every pass but only does work when SelectShader's answer differs from the last one, for
    /// example when rawTextureRendering is toggled on the main camera.
    /// </summary>
    private void adjust_tile_material() {
        var shader = SelectShader();
        if (shader == _currentShader) return;
        _currentShader = shader;
        var temp = new Material(material) {shader = shader};
        SetupMaterial(temp);

        using (var mods = new RecycleListVO<IIsoLayerMaterialModifier>()) {
            GetComponents(mods.list);
            foreach (var tile in _tiles) {
                tile.SetMaterial(temp, mods.list);
            }
        }

        DestroyImmediate(temp);
        colordirty = false;
    }

    /// <summary>
    /// Tiles are stored as segY rows by segX columns. texid walks them row by row, so tile (i, j)
    /// uses texture index i*segX + j.
    /// </summary>
    private void build_blocks() {
        clear_containers();
        if (!texture)
            throw new Exception($"IsoLayer :{gameObject.scene.name}.{name} texture lost");
        _tiles = new Array2D<IsoTile_Dll>(texture.segY, texture.segX);
        var tilesize = new Vector2(texture.segW, texture.segH);
        var shader = SelectShader();
        _currentShader = shader;
        var temp = new Material(material) {shader = shader};
        SetupMaterial(temp);
        var texid = 0;
        var layer = gameObject.layer;

        using (var mods = new RecycleListVO<IIsoLayerMaterialModifier>()) {
            var list = mods.list;
            GetComponents(list);
            for (var i = 0; i < _tiles.row; i++) {
                for (var j = 0; j < _tiles.col; j++) {
                    var tile = CreateBlock(i, j);
                    var obj = tile.gameObject;
                    // Generated tiles are kept out of saved scenes and builds because they are
                    // recreated on every rebuild.
                    obj.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                    obj.layer = layer;
                    obj.transform.SetParent(container, false);
                    obj.transform.localEulerAngles = Vector3.zero;

                    tile.receiveShadow = receiveShadow;
                    tile.reflectionProbe = reflectionProbe;
                    tile.lightProbe = lightProbe;
                    tile.shadowCast = shadowCaster;

                    tile.initset_Position(i, j)
                        .initset_TextureSize(tilesize)
                        .initset_TextureURL(texture.textures[texid])
                        .initset_FullTransparent(texid < texture.fullTransparent.Length && texture.fullTransparent[texid])
                        .initset_Mesh(_mesh)
                        .SetMaterial(temp, list)
                        .Create();

                    texid++;
                    _tiles.Set(i, j, tile);
                }
            }
        }

        DestroyImmediate(temp);
        colordirty = false;
    }

    private void clear_containers() {
        var total = container.childCount;
        // Walks children from the last one because DestroyImmediate removes a child at once, which
        // shifts the indices after it.
        while (--total >= 0) {
            var child = container.GetChild(total);
            DestroyImmediate(child.gameObject);
        }
        _tiles = null;
        _rendering.Clear();
        _range = default(IntRange);
    }

    /// <summary>
    /// Reports the replace pair whenever the current shader is not the template material's shader.
    /// </summary>
    public RenderQueue GetRenderQueue() {
        var isdef = _currentShader == material.shader;
        return isdef ? basic : replace;
    }

    protected void OnDestroy() {
        StopAllCoroutines();
        clear_containers();
        if (_mesh)
            DestroyImmediate(_mesh);
    }

    #endregion Rebuild

    #region Render

    private IntRange calc_range(Rect area) {
        // Converts one tile's pixel size to world units. For example, segW 256 at 100 pixels per
        // unit gives 2.56; height is also scaled by the canvas scalez.
        var grid = 1f / _canvas.pixelPerUnits;
        var width = texture.segW * grid;
        var height = texture.segH * grid * _canvas.scalez;
        return new IntRange().Calculator(area, transform.position, width, height);
    }

    private void update_renderer(Rect area, bool instant) {
        if (!_canvas) return;
        if (_tiles == null)
            return;
        adjust_tile_material();

        if (colordirty) {
            colordirty = false;
            foreach (var tile in _tiles) {
                tile.SetColor(color);
            }
        }
        var range = calc_range(area);
        // An empty range leaves the current visibility as it is.
        if (range.width() <= 0 || range.height() <= 0)
            return;
        // Below alpha 0.01, the pass purges and then resets _range without showing tiles, so every
        // later pass repeats until alpha rises. In purge_outside, every tile is hidden regardless
        // of range only below 0.001.
        if (_range != range || color.a < 0.01f) {
            _range = range;
            range = range.Expend(expendGrid);
            purge_outside(range);
            if (color.a < 0.01f) {
                _range = default(IntRange);
                return;
            }
            add_inside(range, instant);
        }
    }

    private void purge_outside(IntRange range) {
        try {
            // With expendGrid 1 and expendRemoveGrid 2, the range already grown by 1 grows by 1
            // more, so tiles stay visible until they are 2 tiles outside the area.
            var expend = expendRemoveGrid - expendGrid;
            if (expend < 1)
                expend = 1;
            range = range.Expend(expend);
            foreach (var tile in _rendering) {
                if (!range.InRange(tile.row, tile.col) || color.a < 0.001f) {
                    h_removes.Add(tile);
                    tile.SetVisible(false);
                }
            }
            // Removal happens after the loop because changing a HashSet during foreach throws.
            for (var i = 0; i < h_removes.Count; i++) {
                _rendering.Remove(h_removes[i]);
            }
        }
        finally {
            h_removes.Clear();
        }
    }

    private void add_inside(IntRange range, bool instant) {
        // Clamps to the grid, then shows every non-null tile that is not marked fully transparent.
        // Adding an already-shown tile to the set has no effect.
        range = range.Limite(_tiles.col, _tiles.row);
        for (var i = range.y; i < range.yMax; i++) {
            for (var j = range.x; j < range.xMax; j++) {
                var tile = _tiles.Get(i, j);
                if (tile && !tile.fullTransparent) {
                    tile.SetVisible(true);
                    if (instant) tile.StartRenderNow();
                    _rendering.Add(tile);
                }
            }
        }
    }

    #endregion Render
}
}
