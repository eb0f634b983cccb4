// Stand-in for the Unity engine: colliders, RaycastHit and Physics (no physics world: casts test the ray against the active colliders' bounds)
using System.Collections.Generic;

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
                // Rotation is left out: the local size is only scaled, so a rotated collider gets
                // the same box as an unrotated one, while Unity's bounds encloses the rotated
                // shape.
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
        /// <summary>
        /// sharedMesh has no effect on casts: the base zero localSize gives a mesh collider a
        /// zero-size box, unlike Unity, which tests against the mesh.
        /// </summary>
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
            float nearest = float.PositiveInfinity;
            foreach (var hit in RaycastAll(ray, maxDistance, layerMask))
            {
                float d = Vector3.Distance(ray.origin, hit.point);
                if (d < nearest)
                {
                    nearest = d;
                    hitInfo = hit;
                }
            }
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in EngineLoop.AllObjects(typeof(Collider)))
            {
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && Enter(c.bounds, ray, maxDistance, out float d))
                    hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(d) });
            }
            return hits.ToArray();
        }

        // Slab test: the distance at which the ray enters the box; a box behind the ray, beyond
        // maxDistance or holding the ray's origin is not hit.
        static bool Enter(Bounds b, Ray ray, float maxDistance, out float enter)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 o = ray.origin, dir = ray.direction, min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (dir[i] == 0f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                        near = float.PositiveInfinity;
                    continue;
                }
                float t1 = (min[i] - o[i]) / dir[i], t2 = (max[i] - o[i]) / dir[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            enter = near;
            return near >= 0f && near <= far && near <= maxDistance;
        }
    }
}
