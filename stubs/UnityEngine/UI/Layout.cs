// Stand-in for the Unity engine: UI layout interfaces, ContentSizeFitter, LayoutRebuilder and DrivenRectTransformTracker
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        AnchoredPositionX = 2,
        AnchoredPositionY = 4,
        SizeDeltaX = 4096,
        SizeDeltaY = 8192,
        SizeDelta = 12288
    }

    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
        }

        public void Clear()
        {
        }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public class ContentSizeFitter
    {
        public enum FitMode
        {
            Unconstrained = 0,
            PreferredSize = 2
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetLayoutProperty(rect, e => e.minWidth, 0f) : GetLayoutProperty(rect, e => e.minHeight, 0f);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        }

        public static float GetPreferredWidth(RectTransform rect)
        {
            return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
        }

        static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
                return 0f;
            float value = defaultValue;
            int priority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled)
                    continue;
                int p = e.layoutPriority;
                if (p < priority)
                    continue;
                float v = property(e);
                if (v < 0f)
                    continue;
                if (p > priority)
                {
                    value = v;
                    priority = p;
                }
                else if (v > value)
                    value = v;
            }
            return value;
        }
    }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            CanvasUpdateRegistry.RegisterLayout(rect);
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            // GetComponentsInChildren returns parents before their children, so each element
            // computes its inputs before its children do; Unity calculates children first. A group
            // that sizes to its children can therefore read values from the previous pass.
            var elements = layoutRoot.GetComponentsInChildren<ILayoutElement>();
            foreach (var e in elements)
                e.CalculateLayoutInputHorizontal();
            foreach (var c in layoutRoot.GetComponentsInChildren<ILayoutController>())
                c.SetLayoutHorizontal();
            foreach (var e in elements)
                e.CalculateLayoutInputVertical();
            foreach (var c in layoutRoot.GetComponentsInChildren<ILayoutController>())
                c.SetLayoutVertical();
        }
    }
}
