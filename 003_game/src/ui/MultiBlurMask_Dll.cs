/*
 * Builds a mask texture from a set of meshes, optionally blurs it, and feeds it to the Image's
 * material as _Mask. On enable it creates the materials, a render texture sized from the sprite,
 * and a hidden container at the scene root. The container holds a disabled orthographic camera and
 * one renderer object per entry in filters. Each bit of seed switches one of those mesh objects on
 * or off; Blit renders the active ones into the texture and Blur softens it. ModifyMesh gives the
 * Image quad 0..1 coordinates in uv1 so the shader can sample the mask across it.
 */
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace game.ui
{
    public abstract class MultiBlurMask_Dll : UIBehaviour
        , IMeshModifier
        , IValueField<long>
    {
        /// <summary>
        /// Blur runs blurInteration + 1 halving passes; when it is zero, no blur material is
        /// created at all.
        /// </summary>
        public int blurInteration;
        public float blurOffset = 0.1f;
        /// <summary>
        /// Scales sprite pixel size to render texture size: a 256x128 sprite with 0.5 gives a
        /// 128x64 texture.
        /// </summary>
        public float textureRatio = 0.5f;

        public Shader renderShader;
        public Shader blurShader;
        public Shader maskShader;

        /// <summary>
        /// Bit i decides whether renderer object i is drawn.
        /// </summary>
        [SerializeField]
        long _seed = 4;

        bool _isDirty;

        /// <summary>
        /// A new seed marks the mask dirty and re-renders at once. If the component is disabled,
        /// Blit skips but the flag stays set, so the next OnEnable renders it.
        /// </summary>
        public long seed
        {
            get { return _seed; }
            set
            {
                if (_seed != value)
                {
                    _seed = value;
                    _isDirty = true;
                    Blit();
                }
            }
        }

        public ImageMeshFilter_Dll[] filters;

        RenderTexture _renderTexture;
        Image _image;
        Camera _camera;

        GameObject[] _children;

        float _texWidth;
        float _texHeight;

        Material _material;
        Material _maskMaterial;
        Material _blurMaterial;
        GameObject _container;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (!_image)
                _image = GetComponent<Image>();

            if (!_material)
            {
                _material = new Material(renderShader);
                _material.name = "__MULTI_MASK_BLEND__";
                // The material is created once and assigned to the Image; later enables only
                // update its textures and keywords.
                _image.material = _material;
            }

            if (!_maskMaterial)
            {
                _maskMaterial = new Material(maskShader);
                _maskMaterial.name = "__MULTI_MASK_MASK__";
            }

            // The blur material is created only when a blur shader, at least one iteration and a
            // positive offset are all present at enable time; without it, Blur does nothing.
            if (!_blurMaterial && blurShader && blurInteration > 0 && blurOffset > 0)
            {
                _blurMaterial = new Material(blurShader);
                _blurMaterial.name = "__MULTI_MASK_BLUR__";
                _blurMaterial.SetFloat("_Offset", blurOffset);
            }

            var sprite = _image.sprite;
            if (sprite)
            {
                var rect = sprite.rect;
                // Texture size is re-read from the sprite on each enable; the render texture
                // itself is created only when missing, which it is after every OnDisable.
                _texWidth = rect.width * textureRatio;
                _texHeight = rect.height * textureRatio;
                _material.SetTexture("_MainTex", sprite.texture);
                _material.DisableKeyword("MASK_ETC1");
                // With an alpha split texture, the material takes alpha from it under the
                // SPRITE_ETC1 keyword.
                if (sprite.associatedAlphaSplitTexture)
                {
                    _material.SetTexture("_AlphaTex", sprite.associatedAlphaSplitTexture);
                    _material.EnableKeyword("SPRITE_ETC1");
                }
                else
                {
                    _material.SetTexture("_AlphaTex", null);
                    _material.DisableKeyword("SPRITE_ETC1");
                }
            }
            else
            {
                _material.DisableKeyword("SPRITE_ETC1");
                _material.SetTexture("_MainTex", null);
                _material.SetTexture("_AlphaTex", null);
            }

            if (!_container)
            {
                _container = new GameObject("__MULTI_BLUR_MASK_CONTAINER__");
                // The container is not parented to this object and sits at the world origin, so
                // its children's local positions equal world positions.
                _container.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            }

            if (!_camera)
            {
                var go = new GameObject();
                go.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                go.name = "__MULTI_BLUR_MASK_BLIT_CAMERA__";
                go.transform.position = Vector3.back * 0.5f;
                go.transform.eulerAngles = Vector3.zero;
                _camera = go.AddComponent<Camera>();
                _camera.orthographic = true;
                // The camera stays disabled and renders only when Blit calls Render.
                _camera.enabled = false;
                // int.MinValue has only bit 31 set, so the camera sees only layer 31, the layer
                // given to the mesh objects below.
                _camera.cullingMask = int.MinValue;
                _camera.clearFlags = CameraClearFlags.SolidColor;
                _camera.backgroundColor = Color.clear;
                _camera.transform.SetParent(_container.transform, false);
            }

            // Renderer objects are built once; filters added later are not picked up while
            // _children is set.
            if (null == _children)
            {
                _children = new GameObject[filters.Length];
                if (filters.Length != 0)
                {
                    for (int i = 0; i < filters.Length; i++)
                    {
                        var filter = filters[i];
                        var mesh = filter.mesh;
                        GameObject go = new GameObject(string.Format("__{0}__RenderGO_", mesh.name));
                        go.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                        MeshFilter mf = go.AddComponent<MeshFilter>();
                        mf.sharedMesh = mesh.mesh;
                        MeshRenderer mr = go.AddComponent<MeshRenderer>();
                        mr.material = _maskMaterial;
                        // Only the filter's position is carried over, converted into this object's
                        // local space; the copy keeps default rotation and scale under the
                        // container.
                        var pos = filter.transform.position;
                        pos = transform.worldToLocalMatrix.MultiplyPoint(pos);
                        go.transform.SetParent(_container.transform, false);
                        go.transform.localPosition = pos;
                        go.layer = 31;
                        _children[i] = go;
                    }
                }
            }

            if (!_renderTexture)
            {
                // A new texture is marked dirty so that the following Blit draws into it.
                _renderTexture = new RenderTexture((int)(_texWidth), (int)(_texHeight), 0);
                _material.SetTexture("_Mask", _renderTexture);
                _camera.targetTexture = _renderTexture;
                _isDirty = true;
            }

            _container.SetActive(true);
            Blit();
        }

        private void Blit()
        {
            if (!_camera)
                return;

            if (!_isDirty)
                return;

            if (!isActiveAndEnabled)
                return;

            _isDirty = false;

            for (int i = 0; i < _children.Length; i++)
            {
                var child = _children[i];
                // Seed 5 (binary 101) turns on children 0 and 2 and turns off child 1; SetActive
                // is called only when a child's state actually changes.
                var value = ((1L << i) & _seed) != 0;
                if (value != child.activeSelf)
                {
                    child.SetActive(value);
                }
            }

            var mat = Matrix4x4.identity;
            // Since _texWidth is sprite width times textureRatio, m00 works out to 2 / sprite
            // width. For a 256-wide sprite, x from -128 to 128 around the camera fills the
            // texture, whatever the ratio.
            mat.m00 = 2.0f / _texWidth * textureRatio;
            mat.m11 = 2.0f / _texHeight * textureRatio;
            _camera.projectionMatrix = mat;
            // Enabled only for the manual Render call, then disabled again so it does not render
            // every frame.
            _camera.enabled = true;
            _camera.Render();
            _camera.enabled = false;

            Blur();
        }

        void Blur()
        {
            if (_blurMaterial)
            {
                int width = (int)(_texWidth);
                int height = (int)(_texHeight);

                RenderTexture rtA = RenderTexture.GetTemporary(width, height, 0);
                Graphics.Blit(_renderTexture, rtA);

                // Each pass halves the size: a 128x64 texture with blurInteration 2 is blurred at
                // 64x32, 32x16 and 16x8, then stretched back into the full-size _renderTexture.
                for (int i = 0; i <= blurInteration; ++i)
                {
                    RenderTexture rtB = RenderTexture.GetTemporary(rtA.width / 2, rtA.height / 2, 0);
                    Graphics.Blit(rtA, rtB, _blurMaterial);
                    // Each temporary texture is released as soon as its successor holds the
                    // result.
                    RenderTexture.ReleaseTemporary(rtA);
                    rtA = rtB;
                }

                Graphics.Blit(rtA, _renderTexture);
                RenderTexture.ReleaseTemporary(rtA);
            }
        }

        public void ModifyMesh(Mesh mesh)
        {
            using (var vh = new VertexHelper(mesh))
            {
                ModifyMesh(vh);
                vh.FillMesh(mesh);
            }
        }

        public void ModifyMesh(VertexHelper verts)
        {
            // Only a four-vertex quad is handled; any other mesh is logged and left unchanged.
            if (verts.currentVertCount != 4)
            {
                Debug.LogError(string.Format("Modify Mesh Error: vercount={0}", verts.currentVertCount));
                return;
            }

            // The corner order bottom-left, top-left, top-right, bottom-right matches the vertex
            // order of a simple Image quad, so uv1 spans 0..1 across it.
            Vector2[] uvs = new Vector2[4];
            uvs[0] = new Vector2(0, 0);
            uvs[1] = new Vector2(0, 1);
            uvs[2] = new Vector2(1, 1);
            uvs[3] = new Vector2(1, 0);

            UIVertex vert = new UIVertex();
            for (int i = 0; i < 4; i++)
            {
                verts.PopulateUIVertex(ref vert, i);
                vert.uv1 = uvs[i];
                verts.SetUIVertex(vert, i);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (_container)
            {
                _container.SetActive(false);
            }

            // Destroying the texture here means the next OnEnable creates a new one and re-renders
            // the mask.
            if (_renderTexture)
            {
                Destroy(_renderTexture);
                _renderTexture = null;
            }
        }

        protected override void OnDestroy()
        {
            // Destroying the container also removes the camera and every renderer object, so their
            // references are cleared too.
            GameObjectUtils.DestroyImmediate(_container);
            _camera = null;
            _children = null;

            if (_renderTexture)
            {
                Destroy(_renderTexture);
                _renderTexture = null;
            }

            if (_maskMaterial)
            {
                Destroy(_maskMaterial);
            }

            if (_material)
            {
                Destroy(_material);
            }

            if (_blurMaterial)
            {
                Destroy(_blurMaterial);
            }
        }

        /// <summary>
        /// Goes through the seed property, so it marks dirty and re-renders only when the value
        /// differs.
        /// </summary>
        void IValueField<long>.SetValue(long val)
        {
            seed = val;
        }

        long IValueField<long>.GetValue()
        {
            return _seed;
        }
    }
}
