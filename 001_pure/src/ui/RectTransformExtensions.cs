using UnityEngine;

namespace pure.ui
{
    /// <summary>
    /// Screen-space bounds and placement helpers for UI rects. Screen points come through the
    /// canvas camera, or are the world points themselves on an overlay canvas.
    /// </summary>
    public static class RectTransformExtensions
    {
        private static Camera canvas_camera(Transform t)
        {
            var canvas = t.GetComponentInParent<Canvas>();
            if (!canvas) return null;
            canvas = canvas.rootCanvas;
            return canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        }

        public static Rect GetScreenBounds(this RectTransform t)
        {
            return bounds(t, null, canvas_camera(t));
        }

        public static Rect GetBounds(this RectTransform t, RectTransform relative = null)
        {
            return bounds(t, relative, null);
        }

        private static Rect bounds(RectTransform t, RectTransform relative, Camera cam)
        {
            var r = t.rect;
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 4; i++)
            {
                var p = t.TransformPoint(new Vector3((i & 1) == 0 ? r.xMin : r.xMax, (i & 2) == 0 ? r.yMin : r.yMax));
                if (relative) p = relative.InverseTransformPoint(p);
                Vector2 s = cam ? cam.WorldToScreenPoint(p) : p;
                min = Vector2.Min(min, s);
                max = Vector2.Max(max, s);
            }

            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        public static Rect CalcScreenArea(this RectTransform t)
        {
            return GetScreenBounds(t);
        }

        /// <summary>
        /// Stretches t over its parent with no offsets, scale or rotation.
        /// </summary>
        public static void NormalizeRectTransform(this RectTransform t)
        {
            t.anchorMin = Vector2.zero;
            t.anchorMax = Vector2.one;
            t.pivot = new Vector2(0.5f, 0.5f);
            t.sizeDelta = Vector2.zero;
            t.anchoredPosition = Vector2.zero;
            t.localScale = Vector3.one;
            t.localRotation = Quaternion.identity;
        }

        public static Vector2 ScreenToUI(this Vector2 screen, RectTransform panel, Camera cam)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(panel, screen, cam, out var local);
            return local;
        }

        /// <summary>
        /// Moves t along axis (0 = x, 1 = y) so its centre meets the centre of target.
        /// </summary>
        public static void Snap(this RectTransform t, RectTransform target, int axis)
        {
            if (!target) return;
            snap_world(t, target.TransformPoint(target.rect.center), axis);
        }

        /// <summary>
        /// Moves t along axis so its centre meets the screen point position plus offset.
        /// </summary>
        public static void Snap(this RectTransform t, Vector2 position, Vector2 offset, int axis)
        {
            var parent = t.parent as RectTransform;
            if (!parent) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, position + offset, canvas_camera(t), out var local);
            snap_world(t, parent.TransformPoint(local), axis);
        }

        private static void snap_world(RectTransform t, Vector3 world, int axis)
        {
            Vector2 delta = t.InverseTransformPoint(world) - (Vector3) t.rect.center;
            delta = Vector2.Scale(delta, t.localScale);
            var pos = t.anchoredPosition;
            pos[axis] += delta[axis];
            t.anchoredPosition = pos;
        }
    }
}
