/*
 * Holds the shared rendering settings of an isometric layer and turns them into tile material
 * state. Derived layers implement Initialize and Tick. They pick a shader with SelectShader, copy
 * the template material with that shader, and call SetupMaterial on the copy. SetupMaterial
 * chooses the basic or replace render queue pair by comparing the copy's shader with the
 * template's, so the shader must be assigned before it runs. The color setter raises colordirty,
 * which IsoLayer_Dll clears after pushing the color to its tiles.
 */
using System;
using game.manager;
using pure.utils.material;
using UnityEngine;
using UnityEngine.Rendering;

namespace game.mono.isometric {
public abstract class IsoGraphics : MonoBehaviour {
    public enum BlockType {
        Background,
        Water,
        SkyBox
    }

    [Serializable]
    public struct RenderQueue {
        public int opaque;
        public int transparent;

        public RenderQueue(int opq, int trans) {
            opaque = opq;
            transparent = trans;
        }
    }

    #region Property

    public SegmentSprite_Dll texture;

    public RenderQueue basic;
    /// <summary>
    /// Used whenever a tile material's shader differs from the template material's shader.
    /// </summary>
    public RenderQueue replace = new RenderQueue(2100, 2120);

    public BlockType blockType;
    public LightProbeUsage lightProbe = LightProbeUsage.BlendProbes;
    public ReflectionProbeUsage reflectionProbe = ReflectionProbeUsage.BlendProbes;

    [SerializeField]
    private Color _color = Color.white;

    public float cutThreshold = 0.5f;
    public bool transparent;
    public BlendMode src = BlendMode.SrcAlpha;
    public BlendMode dst = BlendMode.OneMinusSrcAlpha;
    public bool receiveShadow;
    public ShadowCastingMode shadowCaster;
    public bool cutoff;
    public Shader replaceShader;
    public Material material;

    /// <summary>
    /// Set only when color actually changes, so assigning the same color triggers no tile update.
    /// </summary>
    protected bool colordirty;

    #endregion

    #region BaseMethod

    protected internal abstract void Initialize(Rect area);

    protected internal abstract void Tick(Rect area);

    #endregion

    #region Method

    public Color color {
        get { return _color; }
        set {
            if (_color != value) {
                _color = value;
                colordirty = true;
            }
        }
    }

    /// <summary>
    /// True only when the scene's main camera exists and carries an IsoRenderQueue_Dll with
    /// rawTextureRendering enabled.
    /// </summary>
    public static bool hasReplaceRenderQueue {
        get {
            var cam = SceneCenter.mainCamera;
            if (!cam) return false;
            var queue = cam.GetComponent<IsoRenderQueue_Dll>();
            return queue && queue.rawTextureRendering;
        }
    }

    /// <summary>
    /// Returns the template shader unless replacement rendering is active. Even then, only
    /// Background blocks switch, and only if replaceShader is assigned; Water and SkyBox keep the
    /// template shader.
    /// </summary>
    protected Shader SelectShader() {
        var defShader = material.shader;
        if (!hasReplaceRenderQueue)
            return defShader;

        switch (blockType) {
            case BlockType.Background:
                return replaceShader ? replaceShader : defShader;
            case BlockType.Water:
            case BlockType.SkyBox:
                return defShader;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    protected void SetupMaterial(Material temp) {
        temp.SetColor(ShaderProperty.Color, color);

        temp.SetInt(ShaderProperty.Source, (int) src);
        temp.SetInt(ShaderProperty.Dest, (int) dst);

        // Needs both the transparent flag and alpha below 1 for the transparent queue. For
        // example, alpha 0.5 with transparent false still gets the opaque value.
        var queueLevel = temp.shader == material.shader ? basic : replace;
        var renderQueue = _color.a < 1 && transparent ? queueLevel.transparent : queueLevel.opaque;
        temp.renderQueue = renderQueue;

        // Each keyword is explicitly enabled or disabled, so a material copied from one with the
        // keyword set doesn't keep a stale state.
        if (cutoff) {
            temp.SetFloat(ShaderProperty.CutThreshold, cutThreshold);
            temp.EnableKeyword("CUT_OFF");
        }
        else temp.DisableKeyword("CUT_OFF");

        if (transparent) temp.EnableKeyword("TRANSPARENT");
        else temp.DisableKeyword("TRANSPARENT");
    }

    #endregion
}
}
