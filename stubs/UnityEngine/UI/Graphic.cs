// Stand-in for the Unity engine: Graphic (a dirty graphic rebuilds its mesh through OnPopulateMesh after LateUpdate, when the loop sends willRenderCanvases) and CanvasUpdateRegistry
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        PreRender = 3
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        internal static readonly List<Graphic> s_Active = new List<Graphic>();
        static readonly VertexHelper s_VertexHelper = new VertexHelper();
        static Mesh s_Mesh;
        static Material s_DefaultUI;
        protected static Texture2D s_WhiteTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false) { name = "UnityWhite" };

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        bool m_VertsDirty;
        bool m_MaterialDirty;

        public static Material defaultGraphicMaterial
        {
            get { return s_DefaultUI ? s_DefaultUI : (s_DefaultUI = new Material(Shader.Find("UI/Default"))); }
        }

        protected static Mesh workerMesh
        {
            get { return s_Mesh ? s_Mesh : (s_Mesh = new Mesh()); }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        public virtual Material material
        {
            get { return m_Material ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                    return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public Material materialForRendering
        {
            get
            {
                var m = material;
                foreach (var modifier in GetComponents<IMaterialModifier>())
                    m = modifier.GetModifiedMaterial(m);
                return m;
            }
        }

        public virtual Texture mainTexture
        {
            get { return s_WhiteTexture; }
        }

        UnityEngine.Events.UnityAction m_OnDirtyLayoutCallback;
        UnityEngine.Events.UnityAction m_OnDirtyVertsCallback;

        public void RegisterDirtyLayoutCallback(UnityEngine.Events.UnityAction action) { m_OnDirtyLayoutCallback += action; }
        public void UnregisterDirtyLayoutCallback(UnityEngine.Events.UnityAction action) { m_OnDirtyLayoutCallback -= action; }
        public void RegisterDirtyVerticesCallback(UnityEngine.Events.UnityAction action) { m_OnDirtyVertsCallback += action; }
        public void UnregisterDirtyVerticesCallback(UnityEngine.Events.UnityAction action) { m_OnDirtyVertsCallback -= action; }

        public void SetLayoutDirty()
        {
            if (rectTransform != null)
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            m_OnDirtyLayoutCallback?.Invoke();
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            // Alpha is applied immediately, and duration and ignoreTimeScale are ignored; Unity
            // tweens over the duration.
            canvasRenderer.SetAlpha(alpha);
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// The graphic is registered even when it is inactive, unlike Unity; PerformUpdate skips
        /// inactive graphics later.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
            m_VertsDirty = true;
            CanvasUpdateRegistry.RegisterGraphic(this);
            m_OnDirtyVertsCallback?.Invoke();
        }

        public virtual void SetMaterialDirty()
        {
            m_MaterialDirty = true;
            CanvasUpdateRegistry.RegisterGraphic(this);
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (m_VertsDirty)
            {
                m_VertsDirty = false;
                UpdateGeometry();
            }
            if (m_MaterialDirty)
            {
                m_MaterialDirty = false;
                UpdateMaterial();
            }
        }

        /// <summary>
        /// No IMeshModifier components are applied to the generated mesh, unlike Unity.
        /// </summary>
        protected virtual void UpdateGeometry()
        {
            s_VertexHelper.Clear();
            OnPopulateMesh(s_VertexHelper);
            s_VertexHelper.FillMesh(workerMesh);
            canvasRenderer.SetMesh(workerMesh);
        }

        protected virtual void UpdateMaterial()
        {
            if (!IsActive())
                return;
            canvasRenderer.SetMaterial(materialForRendering, 0);
            canvasRenderer.SetTexture(mainTexture);
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            var c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public Vector2 PixelAdjustPoint(Vector2 point)
        {
            // The point comes back unchanged; Unity snaps it to pixels on a pixel-perfect canvas.
            return point;
        }

        public Rect GetPixelAdjustedRect()
        {
            return rectTransform.rect;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Active.Add(this);
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            s_Active.Remove(this);
            base.OnDisable();
        }
    }

    public class CanvasUpdateRegistry
    {
        static readonly List<Graphic> s_Dirty = new List<Graphic>();
        static readonly List<RectTransform> s_Layouts = new List<RectTransform>();

        internal static void RegisterLayout(RectTransform rect)
        {
            if (rect != null && !s_Layouts.Contains(rect))
                s_Layouts.Add(rect);
        }

        internal static void RegisterGraphic(Graphic graphic)
        {
            if (!s_Dirty.Contains(graphic))
                s_Dirty.Add(graphic);
        }

        static bool s_RebuildingLayout;

        public static bool IsRebuildingLayout()
        {
            return s_RebuildingLayout;
        }

        /// <summary>
        /// This is a single pass: queued layouts rebuild first, then each dirty graphic gets one
        /// PreRender rebuild, whereas Unity runs several layout and graphic phases. Graphics that
        /// are inactive or destroyed at this point are dropped from the queue, not re-queued.
        /// </summary>
        public static void PerformUpdate()
        {
            Canvas.SendWillRenderCanvases();
            s_RebuildingLayout = true;
            var layouts = s_Layouts.ToArray();
            s_Layouts.Clear();
            foreach (var r in layouts)
                LayoutRebuilder.ForceRebuildLayoutImmediate(r);
            s_RebuildingLayout = false;
            var dirty = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var g in dirty)
                if (g && g.IsActive())
                    g.Rebuild(CanvasUpdate.PreRender);
        }
    }
}
