/*
 * Helpers that instantiate under a parent, create a stretched empty container, and copy one
 * transform's layout onto another.
 */
using UnityEngine;

namespace pure.ui
{
    public static class UIUtiltiy
    {
        public static GameObject Instantiate(GameObject prefab, Transform parent, bool worldPositionStays)
        {
            // With worldPositionStays false, the copy keeps the prefab's local values under
            // parent.
            return Object.Instantiate(prefab, parent, worldPositionStays);
        }

        /// <summary>
        /// An empty RectTransform stretched over its future parent.
        /// </summary>
        public static RectTransform GetUIContainer(HideFlags flags)
        {
            var go = new GameObject("container", typeof(RectTransform)) { hideFlags = flags };
            var rt = (RectTransform) go.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            return rt;
        }

        /// <summary>
        /// A plain Transform gets only local position, rotation and scale. anchoredPosition is
        /// written last, so it is the value that stands after anchors, pivot and size change.
        /// </summary>
        public static void CopyTransfrom(RectTransform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (to is RectTransform rt)
            {
                rt.anchorMin = from.anchorMin;
                rt.anchorMax = from.anchorMax;
                rt.pivot = from.pivot;
                rt.sizeDelta = from.sizeDelta;
                rt.anchoredPosition = from.anchoredPosition;
            }
        }
    }
}
