/*
 * Represents one cell of an isometric grid, drawn with its own mesh and its own material copy.
 * Callers chain the initset_ setters, Create and SetMaterial; each setter only flags what changed,
 * and Draw applies the flagged mesh, position, material and visibility in that order. Visibility
 * drives the texture: a tile that is visible and not fully transparent starts a coroutine that
 * loads its texture asset. Otherwise the texture is dropped and the asset released, and a load
 * that finishes after the tile stopped rendering does that release itself.
 */
using System.Collections;
using System.Collections.Generic;
using game.mono.mono;
using pure.assetdb;
using pure.utils.material;
using pure.utils.task;
using UnityEngine;
using UnityEngine.Rendering;

namespace game.mono.isometric
{
    public abstract class IsoTile_Dll : InvalidatableMono
    {
        public int col { get; private set; }
        public int row { get; private set; }

        public bool fullTransparent { get; private set; }

        private Texture2D _texture;
        private Vector2 _textureSize;
        private string _textureURL;
        /// <summary>
        /// These renderer settings are applied only in Create, so they must be set before it runs.
        /// </summary>
        internal bool receiveShadow;
        internal LightProbeUsage lightProbe;
        internal ReflectionProbeUsage reflectionProbe;
        internal ShadowCastingMode shadowCast;

        private MeshFilter _filter;
        private MeshRenderer _render;

        private Mesh _mesh;
        private Material _material;

        private bool _visible;
        private Coroutine _loadingProcess;
        /// <summary>
        /// Set by StartRenderNow; it makes the next load use Read instead of Load and is cleared
        /// after that read.
        /// </summary>
        private bool _readTextureImmediatorly;
        private Asset_Texture _asset;
        /// <summary>
        /// Result of the last draw_visible call; a load that finishes while this is false throws
        /// its texture away.
        /// </summary>
        private bool _rendering;

        private Asset_Texture find_asset()
        {
            // The asset is looked up once by _textureURL and cached for both loading and release.
            return _asset ?? (_asset = AssetDB.instance.SelectOne<Asset_Texture>(AssetType.Texture, _textureURL));
        }


        /// <summary>
        /// The initset_ setters return this for chaining and mark a redraw only when the value
        /// actually changes.
        /// </summary>
        internal IsoTile_Dll initset_FullTransparent(bool value)
        {
            if (fullTransparent != value)
            {
                fullTransparent = value;
                Invalidate(InvalidateType.Material);
            }

            return this;
        }

        internal IsoTile_Dll initset_TextureURL(string value)
        {
            if (_textureURL != value)
            {
                _textureURL = value;
                Invalidate(InvalidateType.Material);
            }

            return this;
        }

        internal IsoTile_Dll initset_TextureSize(Vector2 value)
        {
            if (_textureSize != value)
            {
                _textureSize = value;
                Invalidate(InvalidateType.Position);
            }

            return this;
        }

        /// <summary>
        /// The mesh is assigned to the filter right away if Create has already run; otherwise
        /// Create assigns it.
        /// </summary>
        internal IsoTile_Dll initset_Mesh(Mesh value)
        {
            if (_mesh != value)
            {
                _mesh = value;

                if (_filter)
                    _filter.mesh = _mesh;

                Invalidate(InvalidateType.Mesh);
            }

            return this;
        }


        internal IsoTile_Dll initset_Position(int r, int c)
        {
            if (col != c || row != r)
            {
                col = c;
                row = r;

                Invalidate(InvalidateType.Position);
            }

            return this;
        }

        /// <summary>
        /// Caches the renderer and filter on the first call; later calls change nothing, so shadow
        /// and probe settings must be set before that first call.
        /// </summary>
        internal IsoTile_Dll Create()
        {
            if (!_render)
            {
                _render = GetComponent<MeshRenderer>();
                _render.receiveShadows = receiveShadow;
                _render.shadowCastingMode = shadowCast;
                _render.lightProbeUsage = lightProbe;
                _render.reflectionProbeUsage = reflectionProbe;
            }

            if (!_filter)
            {
                _filter = GetComponent<MeshFilter>();
                _filter.mesh = _mesh;
            }

            return this;
        }


        internal Material GetMaterial()
        {
            return _material;
        }

        /// <summary>
        /// Any previous copy is destroyed first. The new copy gets the current texture, then each
        /// modifier in turn may return a new material that replaces it, and the last result is
        /// kept.
        /// </summary>
        internal IsoTile_Dll SetMaterial(Material value, IList<IIsoLayerMaterialModifier> modifiers)
        {
            destroy_material();

            _material = new Material(value)
            {
                name = "__BLOCK_MATERIAL__",
                hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild,
            };

            _material.SetTexture(ShaderProperty.MainTex, _texture);

            if (modifiers != null)
            {
                for (int i = 0; i < modifiers.Count; i++)
                {
                    _material = modifiers[i].ModifyMaterial(this, _material);
                }
            }

            Invalidate(InvalidateType.Material);

            return this;
        }

        /// <summary>
        /// Has no effect until SetMaterial has created the material copy.
        /// </summary>
        internal IsoTile_Dll SetColor(Color value)
        {
            if (_material)
                _material.SetColor(ShaderProperty.Color, value);
            return this;
        }

        internal IsoTile_Dll SetVisible(bool value)
        {
            if (_visible != value)
            {
                _visible = value;
                Invalidate(InvalidateType.Visible);
            }

            return this;
        }

        protected override void Draw()
        {
            if (IsInvalidate(InvalidateType.Mesh))
                draw_mesh();

            if (IsInvalidate(InvalidateType.Position))
                update_position();

            // Runs before the visibility step, which does nothing until a material exists.
            if (IsInvalidate(InvalidateType.Material))
            {
                draw_style();
                Invalidate(InvalidateType.Visible, false);
            }

            if (IsInvalidate(InvalidateType.Visible))
                draw_visible();
        }

        /// <summary>
        /// The flag is set before drawing so that a load started by this draw reads the texture
        /// with Read.
        /// </summary>
        internal void StartRenderNow()
        {
            _readTextureImmediatorly = true;
            DrawNow();
        }

        private void draw_mesh()
        {
            if (_filter)
                _filter.sharedMesh = _mesh;
        }

        private void draw_style()
        {
            if (!_material)
                return;

            if (_render)
                _render.material = _material;
        }

        private void draw_visible()
        {
            if (!_material)
                return;


            // Example: a tile that is visible but fullTransparent gets its renderer hidden and its
            // texture unloaded.
            bool rendering = _visible && !fullTransparent;
            _rendering = rendering;
            if (_render)
                _render.enabled = rendering;

            if (rendering)
                load_texture();
            else
            {
                // A running load is left alone; when it finishes, the coroutine discards its
                // texture because _rendering is now false.
                if (_loadingProcess == null)
                    unload_texture();
            }
        }

        private void unload_texture()
        {
            _material.SetTexture(ShaderProperty.MainTex, null);
            _texture = null;

            var asset = find_asset();
            asset?.DestroyImmediate();
        }

        private void load_texture()
        {
            // Returns when the texture is already loaded, and starts no second load while one is
            // running.
            if (_texture)
                return;

            if (_loadingProcess == null)
                _loadingProcess = StartCoroutine(read_assetbundle());
        }

        private IEnumerator read_assetbundle()
        {
            var asset = find_asset();

            // Both branches poll once per frame until the task is done.
            if (_readTextureImmediatorly)
            {
                var task = asset.Read(AssetLife.RemoveImmediatorly);

                while (!task.isDone)
                    yield return null;

                _texture = task.asset as Texture2D;
                _readTextureImmediatorly = false;
            }
            else
            {
                var task = asset.Load(AssetLife.RemoveImmediatorly);

                while (!task.isDone)
                    yield return null;
                _texture = task.asset as Texture2D;
            }


            try
            {
                // The tile stopped rendering while the texture was loading, so the asset is
                // released instead of shown.
                if (!_rendering)
                {
                    asset.DestroyImmediate();
                    _texture = null;
                }

                if (_material)
                    _material.SetTexture(ShaderProperty.MainTex, _texture);
            }
            finally
            {
                // Cleared in every case so that a later load can start.
                _loadingProcess = null;
            }
        }

        private void update_position()
        {
            // Converts the grid cell to a local position: a textureSize of (512, 512) with col 2
            // and row 3 gives (1024, 0, 1536).
            Vector3 pos = Vector3.zero;
            pos.x = _textureSize.x * col;
            pos.z = _textureSize.y * row;

            transform.localPosition = pos;
        }

        private void destroy_material()
        {
            if (_material)
            {
                _material.SetTexture(ShaderProperty.MainTex, null);
                _material.SetTexture(ShaderProperty.BumpTex, null);
                GameObject.DestroyImmediate(_material);
            }
        }

        private void stop_loading()
        {
            if (_loadingProcess != null)
            {
                StopCoroutine(_loadingProcess);
                _loadingProcess = null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Deactivating the GameObject stops a running load, so it is started again here.
            if (_loadingProcess != null)
                _loadingProcess = StartCoroutine(read_assetbundle());
        }

        /// <summary>
        /// Frees the material copy made in SetMaterial and stops any running load.
        /// </summary>
        protected void OnDestroy()
        {
            destroy_material();
            StopAllCoroutines();
        }
    }
}
