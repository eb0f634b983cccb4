/*
 * Each frame, scales the boundary rectangle by 0.025 and projects it through targetCamera into
 * viewport space. Where the viewport sits inside that projection decides how far a size-sized
 * rectangle slides across boundary. This object is then placed at that rectangle's scaled corner
 * on the XZ plane, keeping its own Y.
 */
using pure.utils.mathTools;
using UnityEngine;

namespace game.mono.isometric
{
    public abstract class IsoBoundary_Dll : MonoBehaviour
    {
        public Camera targetCamera;
        public Rect boundary = new Rect(0, 0, 2048, 2048);
        public Vector2 size = new Vector2(1024, 1024);
        /// <summary>
        /// Writes the rect's corners into the XZ plane at y 0, in the order (x, y), (xMax, y),
        /// (xMax, yMax), (x, yMax).
        /// </summary>
        static void Push(Rect rect, Vector3[] to)
        {
            to[0] = new Vector3(rect.x, 0, rect.y);
            to[1] = new Vector3(rect.xMax, 0, rect.y);
            to[2] = new Vector3(rect.xMax, 0, rect.yMax);
            to[3] = new Vector3(rect.x, 0, rect.yMax);
        }

        static Vector3[] pointA = new Vector3[4];

        public void Update()
        {
            if (!targetCamera)
            {
                return;
            }

            Push(boundary, pointA);
            //这里设定比例误差为1:40
            var _matrix = Matrix4x4.Scale(Vector3.one * 0.025f);
            for (int i = 0; i < 4; i++)
            {
                pointA[i] = targetCamera.WorldToViewportPoint(_matrix.MultiplyPoint(pointA[i]));
            }

            var rect = RectMath2F.CaculateBoundary(pointA);
            // Example: a projected rect with x -0.5 and width 2 gives factor 0.5. With the default
            // 2048 boundary and 1024 size, xt = 0.5 * 1024 = 512, which is placed at 12.8 world
            // units.
            var factorx = (0 - rect.x) / (rect.width - 1);
            var factory = (0 - rect.y) / (rect.height - 1);

            var xt = factorx * (boundary.width - size.x) + boundary.x;
            var yt = factory * (boundary.height - size.y) + boundary.y;
            Rect m_rect = new Rect(new Vector2(xt, yt), this.size);

            if (m_rect.x <= boundary.x)
            {
                m_rect.x = boundary.x;
            }

            if (m_rect.xMax >= boundary.xMax)
            {
                m_rect.x = boundary.xMax - m_rect.width;
            }

            if (m_rect.y <= boundary.y)
            {
                m_rect.y = boundary.y;
            }

            if (m_rect.yMax >= boundary.yMax)
            {
                m_rect.y = boundary.yMax - m_rect.height;
            }

            Vector3 dst = _matrix.MultiplyPoint(m_rect.position);
            dst.z = dst.y;
            dst.y = transform.position.y;
            transform.position = dst;
        }
    }
}
