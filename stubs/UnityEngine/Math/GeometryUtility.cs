// Stand-in for the Unity engine: plane/box tests.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var planes = new Plane[6];
            CalculateFrustumPlanes(camera, planes);
            return planes;
        }

        /// <summary>
        /// Unity throws unless planes holds exactly six entries; this stub just writes indices 0 to
        /// 5.
        /// </summary>
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            var m = camera.projectionMatrix * camera.worldToCameraMatrix;
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2;
                float s = i % 2 == 0 ? 1f : -1f;
                var n = new Vector3(m[3] + s * m[row], m[7] + s * m[row + 4], m[11] + s * m[row + 8]);
                float d = m[15] + s * m[row + 12], len = n.magnitude;
                planes[i] = new Plane { normal = n / len, distance = d / len };
            }
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float dist = Vector3.Dot(n, c) + planes[i].distance;
                float radius = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (dist + radius < 0f) return false;
            }
            return true;
        }
    }
}
