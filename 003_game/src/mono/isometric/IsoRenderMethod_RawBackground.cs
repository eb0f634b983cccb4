/*
 * Renders the layers selected by a mask into a screen-sized render texture with a separate hidden
 * camera, and shows that texture on a generated ground plane. Render checks the quality level
 * first. Below the setting's level, it tears everything down and returns the masked layers to the
 * main camera. Otherwise, init_renderer builds the camera and plane once. do_render then
 * reallocates the texture when the screen size changes, grows and positions the plane, and renders
 * the hidden camera with the active fog setting applied. _renderReady makes setup and teardown
 * each run once per switch.
 */
using System.Collections.Generic;
using game.cam;
using game.mono.mono;
using game.scene;
using pure.utils.material;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.Rendering;

namespace game.mono.isometric {
internal class IsoRenderMethod_RawBackground {
    private readonly IsoRenderQueue_Dll.RenderSetting _setting;
    private readonly IsoCameraSetting_Dll _camSetting;
    private readonly Transform _transform;

    private RenderTexture _texture;
    private Camera _rawCamera;
    private MeshFilter _filter;
    private MeshRenderer _renderer;
    private Material _material;
    private Mesh _mesh;
    private Vector2 _meshSize;
    private Shader _replaceShader;
    private bool _renderReady;

    /// <summary>
    /// These read the shared setting on every access, so later changes to the setting are seen,
    /// except the shader, which is cached once.
    /// </summary>
    private IsoRenderQueue_Dll.GraphicLevel graphicLevel => _setting.graphicLevel;
    private int renderQueue => _setting.renderQueue;
    private int mask => _setting.mask;
    private CompareFunction ztest => _setting.zTest;
    private DepthTextureMode depthMode => _setting.depthMode;
    private bool cutoff => _setting.cutoff;
    private float cutThreshold => _setting.cutThreshold;

    internal IsoRenderMethod_RawBackground(IsoRenderQueue_Dll queue, IsoRenderQueue_Dll.RenderSetting set) {
        _setting = set;
        _camSetting = queue.GetComponent<IsoCameraSetting_Dll>();
        _transform = queue.transform;
    }

    /// <summary>
    /// Removes the masked layers from the main camera so they appear only through the texture;
    /// clear_renderer adds them back.
    /// </summary>
    private void init_renderer(Camera main) {
        if (_renderReady) return;
        _renderReady = true;
        // Takes the shader from the setting only while none is cached.
        if (!_replaceShader) _replaceShader = _setting.shader;
        main.cullingMask &= ~mask;
        if (!_rawCamera) {
            var obj = new GameObject("__RAW_BACKGROUND_CAMERA__") {hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild};
            _rawCamera = obj.AddComponent<Camera>();
            // The camera stays disabled, so it renders only through the explicit Render call in
            // do_render. CopyFrom runs before the mask and clear color are overridden.
            _rawCamera.enabled = false;
            _rawCamera.CopyFrom(main);
            _rawCamera.cullingMask = mask;
            _rawCamera.depthTextureMode = depthMode;
            // A fully transparent clear color leaves uncovered parts of the texture empty.
            _rawCamera.backgroundColor = new Color(0, 0, 0, 0);
            obj.transform.SetParent(_transform, false);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
        }
        // The plane and its material are created together, so both are rebuilt after
        // clear_renderer has nulled _filter.
        if (!_filter) {
            var obj = new GameObject("__REPLACE_BACKGROUND_PLANE__") {
                hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild
            };
            obj.transform.SetParent(_transform, false);
            obj.transform.position = Vector3.zero;
            obj.transform.rotation = Quaternion.identity;
            _filter = obj.AddComponent<MeshFilter>();
            _renderer = obj.AddComponent<MeshRenderer>();
            _renderer.shadowCastingMode = ShadowCastingMode.Off;
            _material = new Material(_replaceShader);
            _material.EnableKeyword("SAMPLE_SCREEN");
            _material.SetInt(ShaderProperty.ZTest, (int) ztest);
            _material.renderQueue = renderQueue;
            _renderer.sharedMaterial = _material;
            if (cutoff) {
                _material.EnableKeyword("CUT_OFF");
                _material.SetFloat(ShaderProperty.CutThreshold, cutThreshold);
            }
            else _material.DisableKeyword("CUT_OFF");
        }
    }

    private bool is_texture_dirty() {
        if (!_texture) return true;
        // The texture must match the current screen size; any resize forces reallocation.
        if (_texture.width != Screen.width || _texture.height != Screen.height)
            return true;
        return false;
    }

    internal void Render(Camera cam) {
        if (SceneManager.qualityLevel < (int) graphicLevel) {
            clear_renderer(cam);
            _renderReady = false;
            return;
        }
        init_renderer(cam);
        do_render(cam);
    }

    private void do_render(Camera cam) {
        var isdirty = is_texture_dirty();
        if (isdirty) {
            if (_texture)
                RenderTexture.ReleaseTemporary(_texture);
            // Uses half-float only when the camera allows HDR and the platform supports ARGBHalf;
            // otherwise it falls back to ARGB32.
            var format = !cam.allowHDR || !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf)
                ? RenderTextureFormat.ARGB32
                : RenderTextureFormat.ARGBHalf;

            // Adds a 16-bit depth buffer only when a depth texture mode is requested. The texture
            // is allocated with 4x antialiasing.
            var depth = depthMode == DepthTextureMode.None ? 0 : 16;
            _texture = RenderTexture.GetTemporary(Screen.width, Screen.height, depth, format, RenderTextureReadWrite.Default, 4);
            _rawCamera.targetTexture = _texture;
            _material.SetTexture(ShaderProperty.MainTex, _texture);
            // Also published globally, so other materials can sample the grabbed background.
            Shader.SetGlobalTexture(ShaderProperty.RawBackgroundGrab, _texture);
        }
        build_mesh();
        // Copied every frame so the hidden camera follows the main camera's zoom.
        _rawCamera.orthographicSize = cam.orthographicSize;

        // The fog setting is enabled only around the hidden camera's render and disabled right
        // after.
        var fog = get_fog();
        if (fog)
            fog.EnableSetting();
        _rawCamera.Render();
        if (fog)
            fog.DisableSetting();
    }

    private static readonly List<FogSetting_Dll> h_fogs = new List<FogSetting_Dll>();

    private FogSetting_Dll get_fog() {
        h_fogs.Clear();
        _transform.GetComponents(h_fogs);
        // Scans components from last to first, so the last activated fog setting wins.
        var i = h_fogs.Count;
        while (--i >= 0) {
            if (h_fogs[i].activate)
                return h_fogs[i];
        }
        return null;
    }

    /// <summary>
    /// Rebuilds only when the area grows past the built size; a smaller area keeps the larger mesh.
    /// </summary>
    private bool is_mesh_dirty(Rect rect) {
        if (!_mesh) return true;
        var dx = rect.width - _meshSize.x;
        var dy = rect.height - _meshSize.y;
        if (dx > 0 || dy > 0) return true;
        return false;
    }

    private void clear_renderer(Camera main) {
        if (!_renderReady) return;
        _renderReady = false;
        // A null camera, as passed from Dispose, skips restoring the culling mask.
        if (main) {
            main.cullingMask |= mask;
        }
        if (_mesh) {
            Object.DestroyImmediate(_mesh);
            _mesh = null;
        }
        if (_filter) {
            Object.DestroyImmediate(_filter.gameObject);
            _filter = null;
            _renderer = null;
        }
        if (_texture) {
            RenderTexture.ReleaseTemporary(_texture);
            _texture = null;
        }
        if (_material) Object.DestroyImmediate(_material);
    }

    private void build_mesh() {
        var rect = _camSetting.renderArea;
        if (is_mesh_dirty(rect)) {
            if (_mesh) Object.DestroyImmediate(_mesh);
            var extend = RectMath2F.Extend(rect, 1, 1);
            // The mesh is generated from the enlarged rect with 16 by 16 subdivisions and a 0.002
            // UV inset. Its enlarged size is stored, so small growth within that margin causes no
            // rebuild.
            _mesh = QuadGenerator.Generate(extend.width, extend.height, 16, 16, 0.002f);
            _filter.mesh = _mesh;
            _meshSize = extend.size;
        }
        var pos = _transform.position;
        var dir = _transform.forward;
        var slope = new Ray(pos, dir);
        var plane = new Plane(Vector3.up, Vector3.zero);
        // Projects the transform's forward ray onto the y = 0 plane to find the ground point being
        // viewed. If the ray misses the plane, the transform's own position is used.
        if (plane.Raycast(slope, out var dist)) {
            pos = slope.GetPoint(dist);
        }
        // Places the plane's origin half the render area back from that point on x and z.
        pos.x -= rect.width * 0.5f;
        pos.z -= rect.height * 0.5f;
        var filterTrans = _filter.transform;
        filterTrans.position = pos;
        filterTrans.rotation = Quaternion.identity;
    }

    internal void Dispose() {
        clear_renderer(null);
    }
}
}
