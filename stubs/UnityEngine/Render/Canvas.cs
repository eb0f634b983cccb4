// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer (data holders), ICanvasRaycastFilter and RectTransformUtility
using System;

namespace UnityEngine
{
    [Flags]
    public enum AdditionalCanvasShaderChannels
    {
        None = 0,
        TexCoord1 = 1,
        TexCoord2 = 2
    }

    public class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases willRenderCanvases;

        internal static void SendWillRenderCanvases()
        {
            willRenderCanvases?.Invoke();
        }

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                var c = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var p = t.GetComponent<Canvas>();
                    if (p)
                        c = p;
                }
                return c;
            }
        }

        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class CanvasRenderer : Component
    {
        public Mesh mesh { get; private set; }
        public Material material { get; private set; }
        public Texture texture { get; private set; }
        public Texture alphaTexture { get; private set; }

        Color m_Color = Color.white;

        public bool cull { get; set; }

        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public void SetMesh(Mesh mesh) { this.mesh = mesh; }
        /// <summary>
        /// The index is ignored and only the last material passed is kept, unlike Unity, where the
        /// index picks which of the renderer's material slots to set.
        /// </summary>
        public void SetMaterial(Material material, int index) { this.material = material; }
        public void SetTexture(Texture texture) { this.texture = texture; }
        public void SetAlphaTexture(Texture texture) { alphaTexture = texture; }

        public void Clear()
        {
            mesh = null;
        }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f), dir = Vector3.forward;
            if (cam != null)
                cam.ScreenRay(screenPoint, out origin, out dir);
            Vector3 normal = rect.rotation * Vector3.back;
            float den = Vector3.Dot(dir, normal);
            if (Mathf.Approximately(den, 0f))
                return false;
            float d = Vector3.Dot(rect.position - origin, normal) / den;
            localPoint = rect.InverseTransformPoint(origin + dir * d);
            return true;
        }
    }
}
