// Stand-in for the Unity engine: RectTransform (anchors, pivot, size and the rect they give)
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_sizeDelta = new Vector2(100f, 100f);

        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            if (src is RectTransform r)
            {
                m_anchorMin = r.m_anchorMin;
                m_anchorMax = r.m_anchorMax;
                m_pivot = r.m_pivot;
                m_sizeDelta = r.m_sizeDelta;
            }
        }

        Rect parentRect
        {
            get { return parent is RectTransform p ? p.rect : Rect.zero; }
        }

        Vector2 anchorReference
        {
            get
            {
                var pr = parentRect;
                var a = m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot);
                return pr.min + Vector2.Scale(pr.size, a);
            }
        }

        public Vector2 anchorMin
        {
            get { return m_anchorMin; }
            set { Keep(() => m_anchorMin = value); }
        }

        public Vector2 anchorMax
        {
            get { return m_anchorMax; }
            set { Keep(() => m_anchorMax = value); }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
            set { Keep(() => m_pivot = value); }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { Keep(() => m_sizeDelta = value); }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - anchorReference; }
            set
            {
                var v = value + anchorReference;
                localPosition = new Vector3(v.x, v.y, localPosition.z);
            }
        }

        void Keep(System.Action change)
        {
            var list = new System.Collections.Generic.List<RectTransform>();
            Collect(this, list);
            var saved = list.ConvertAll(r => r.anchoredPosition);
            var sizes = list.ConvertAll(r => r.rect);
            change();
            for (int i = 0; i < list.Count; i++)
                list[i].anchoredPosition = saved[i];
            for (int i = 0; i < list.Count; i++)
                if (list[i].rect != sizes[i] && list[i].gameObject.activeInHierarchy)
                    EngineLoop.DimensionsChanged(list[i].gameObject);
        }

        static void Collect(RectTransform r, System.Collections.Generic.List<RectTransform> list)
        {
            list.Add(r);
            foreach (var c in r.m_children)
                if (c is RectTransform rc)
                    Collect(rc, list);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var sd = m_sizeDelta;
            sd[i] = size - parentRect.size[i] * (m_anchorMax[i] - m_anchorMin[i]);
            sizeDelta = sd;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1f : 0f;
            Vector2 min = m_anchorMin, max = m_anchorMax, sd = m_sizeDelta;
            min[axis] = a;
            max[axis] = a;
            sd[axis] = size;
            Keep(() =>
            {
                m_anchorMin = min;
                m_anchorMax = max;
                m_sizeDelta = sd;
            });
            var ap = anchoredPosition;
            ap[axis] = end ? -inset - size * (1f - m_pivot[axis]) : inset + size * m_pivot[axis];
            anchoredPosition = ap;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // There is no check on the array: a null or too short one throws in this stub, while
            // Unity logs an error and returns.
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(parentRect.size, m_anchorMax - m_anchorMin) + m_sizeDelta;
                return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
