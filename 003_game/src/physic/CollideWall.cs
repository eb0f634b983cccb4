/*
 * Describes collision walls, and copies agent, bullet and wall state into the `cpp_agent` and
 * `cpp_bullet` structs used by the physics solver, then copies the solver's results back. A
 * `CollideWall` is hosted either by an entity, whose id, triangle, weight and mode are set on it,
 * or by a GameObject, whose instance id and live transform are used. `to_agents` and `to_bullet`
 * fill the structs before a solve. `back_agents` and `back_bullet` write the triangle, position,
 * velocity or stop flag back. `RvoData` holds per-entity avoidance tuning, and a shared default
 * instance stands in when an entity has none.
 */
using pure.physic;
using pure.refactor;
using UnityEngine;
using pure.utils.debug;
namespace game.physic
{
    [System.Serializable]
    public class CollideWall
    {
        public enum HostType
        {
            Entity,
            GameObject
        }

        [System.NonSerialized]
        public HostType type;
        /// <summary>
        /// Cached position returned for Entity hosts; it changes only when `UpdatePosition` copies
        /// it from the target's transform.
        /// </summary>
        Vector3 _position;
        int _id;
        public GameObject target;
        [EnumFlag]
        public mono.range.SightWork work;
        public Vector3 position
        {
            get
            {
                // GameObject hosts read the transform on every access, while Entity hosts return
                // the cached `_position`, so a moved entity wall keeps its old position until
                // `UpdatePosition` runs.
                if (type == HostType.GameObject)
                    return transform.position;
                return _position;
            }
        }
        public void UpdatePosition()
        {
            _position = transform.position;
        }
        public long entityId { get; set; }
        public int triangle { get; set; }
        public float weight { get; set; }
        public PhysicMode rvo { get; set; }
        public int componentId
        {
            get
            {
                // The instance id is read lazily and cached, with 0 meaning not yet read.
                if (_id == 0)
                {
                    _id = transform.GetInstanceID();
                }
                return _id;
            }
        }
        public Transform transform
        {
            get
            {
                // Unity's bool conversion also treats a destroyed GameObject as false, so a
                // destroyed target yields null here.
                if (!target)
                    return null;
                return target.transform;
            }
        }
        public int sceneLayer;
        public float radius = 1;
    }
    public static class PhysicTransfer
    {
        /// <summary>
        /// Fallback used when an entity has no `rvo` data; one instance is shared by every such
        /// entity, so its fields must not be changed.
        /// </summary>
        static readonly RvoData m_default_rvo = new RvoData();
        public static void to_agents(ai.entity.IModelEntity e, ref cpp_agent dst, bool tranlsate,ref Matrix4x4 world_to_local)
        {
            dst.id = e.id;
            dst.triangle = e.triangle;
            dst.radius = e.radius;
            // An entity without a physic component gets weight 0; otherwise its `collideLevel` is
            // used.
            dst.weight = e.physic == null ? 0 : e.physic.collideLevel;
            dst.maxSpeed = e.maxSpeed;
            dst.mode = (short)e.physicStatus;

            Vector3 pos = e.position;
            // Only the position is moved into the matrix's space; velocity and preferred velocity
            // are copied unchanged.
            if (tranlsate)
                pos = world_to_local.MultiplyPoint(pos);

            dst.pos = pos;
            dst.velocity = e.velocity;
            dst.prefVelocity = e.preferVelocity;
            RvoData data = e.rvo;
            if (data == null)
            {
                data = m_default_rvo;
                // The default data is always substituted, but the missing data is logged only for
                // entities that use RVO.
                if (e.physicStatus.useRvo)
                    GlobalLogger.Error(string.Format("{0} has not rvo data", e.name));
            }
            dst.neighborDistance = data.neighborDistance;
            dst.timeHorizon = data.timeHorizon;
            dst.timeHorizonObst = data.timeHorizonObst;
            dst.obstDistance = data.obstDistance;
        }

        public static void back_agents(IPhysicScene scene, ref cpp_agent dst, IMovable e)
        {
            e.triangle = dst.triangle;
            e.MoveTo((Vector3)dst.pos);
            e.velocity = dst.velocity;
        }

        public static void to_bullet(ai.firefx.IBullet b, ref cpp_bullet dst)
        {
            dst.id = b.id;
            dst.triangle = b.triangle;
            dst.useGravity = (byte)(b.physicStatus.useGravity ? 1 : 0);
            dst.useCollide = (byte)(b.physicStatus.useCollide ? 1 : 0);
            // Bullets that collide are sent with triangle -1 whatever their own triangle is; for
            // example, `useCollide` true and triangle 12 gives -1.
            if (dst.useCollide != 0)
                dst.triangle = -1;
            dst.position = b.position;
            dst.prevPosition = b.prevPosition;
        }

        public static void back_bullet(ref cpp_bullet src, ai.firefx.IBullet b)
        {
            b.triangle = src.triangle;
            b.groudPosition = src.prevPosition;
            // A stopped bullet keeps its position and only gets the stopped flag; otherwise it
            // moves to the solver's position. `prevPosition` is stored as the ground position in
            // both cases.
            if (src.stopped == 1)
            {
                b.stopped = true;
            }
            else
            {
                b.MoveTo((Vector3)src.position);
            }
        }
        public static void to_wall(CollideWall e, ref cpp_agent dst)
        {
            // Entity walls copy their id, triangle, weight and mode from the properties set on
            // them. GameObject walls use the transform instance id, triangle -1, mode None and
            // zero max speed.
            if (e.type == CollideWall.HostType.Entity)
            {
                dst.id = e.entityId;
                dst.triangle = e.triangle;
                dst.weight = e.weight;
                dst.mode = (short)e.rvo;
            }
            else
            {
                dst.id = e.componentId;
                dst.triangle = -1;
                dst.mode = (short)PhysicMode.None;
                dst.maxSpeed = 0;
            }

            dst.radius = e.radius;
            dst.pos = e.position;
            // Walls do not move, so velocity and every avoidance distance and horizon are sent as
            // zero.
            dst.velocity = default;
            dst.prefVelocity = default;
            dst.neighborDistance = 0;
            dst.timeHorizon = 0;
            dst.timeHorizonObst = 0;
            dst.obstDistance = 0;
        }

    }
    [System.Serializable]
    public class RvoData
    {

        /// <summary>
        /// The ranges limit inspector editing only; the defaults are 3, 2, 2 and 0.5.
        /// </summary>
        [UnityEngine.Range(0.01f, 5)]
        public float neighborDistance = 3;


        [UnityEngine.Range(0.01f, 5)]
        public float timeHorizon = 2;


        [UnityEngine.Range(0.01f, 5)]
        public float obstDistance = 2;

        [UnityEngine.Range(0.01f, 10)]
        public float timeHorizonObst = 0.5f;
    }
}
