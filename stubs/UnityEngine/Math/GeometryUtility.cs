// Stand-in for the Unity engine: plane/box tests.
namespace UnityEngine
{
    public static class GeometryUtility
    {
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
