// Stand-in for the Unity engine: colliders, RaycastHit and Physics (no physics world: casts hit nothing)
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal virtual Vector3 localSize
        {
            get { return Vector3.zero; }
        }

        internal virtual Vector3 localCenter
        {
            get { return Vector3.zero; }
        }

        public Bounds bounds
        {
            get
            {
                var s = Vector3.Scale(transform.lossyScale, localSize);
                return new Bounds(transform.TransformPoint(localCenter), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        public int direction { get; set; } = 1;

        internal override Vector3 localCenter
        {
            get { return center; }
        }

        internal override Vector3 localSize
        {
            get
            {
                float d = radius * 2f, h = Mathf.Max(height, d);
                return new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d);
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider2D : Behaviour
    {
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            return new RaycastHit[0];
        }
    }
}
