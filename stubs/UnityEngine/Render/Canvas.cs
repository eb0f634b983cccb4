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
        public float referencePixelsPerUnit { get; set; } = 100f;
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

        public void SetMesh(Mesh mesh) { this.mesh = mesh; }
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
