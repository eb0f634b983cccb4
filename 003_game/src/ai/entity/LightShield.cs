/*
 * A shield entity held at a fixed distance and angle from its host. Each Tick, before the base
 * tick runs, it recomputes three things: its orientation as host orientation plus angle, its
 * centre at distance along that heading, and the two end points of a width-long segment across it.
 * It is then reinserted into the AOI. Its hit count and mode are changed by the hit-proof
 * auxiliary and the hit test job, and SetBroken records who broke it. GetShape gives the shape
 * those tests use.
 */
using game.ai.machine.vo;
using game.manager;
using game.mono.data;
using game.physic;
using pure.database;
using pure.physic;
using pure.stateMachine.core;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.mathTools;
using XLua;
using UnityEngine;

namespace game.ai.entity
{
    public sealed class LightShield : ComplexEntity, ILightShield
    {
        private IModelEntity   _broker;
        private IAttackSource _attackSrc;

        public LightShield(LuaTable tb)
        {
            animCollection = new AnimCollection();
            width          = tb.Get<float>("width");
            distance       = tb.Get<float>("distance");
            angle          = tb.Get<float>("angle");
            // radius is half the width, so width 2 gives radius 1.
            radius         = width * 0.5f;
        }

        public        int               hit { get; set; }
        public float width { get; }
        public float angle { get; }
        public float distance { get; }
        public        Vector3           position { get; private set; }
        public Vector3 localPosition => position;
        public float  radius         { get; set; }
        public float  height         { get; set; }
        public float  speed          { get; set; }
        public IAoiBlock aoiblock { get; set; }
        public IAoi aoi => SceneCenter.aoi;
        public IPhysicScene navScene => host?.navScene;
        public PhysicStatus physicStatus { get; set; }
        public Movement movement { get; set; }
        public Vector3  velocity { get; set; }
        public Vector3  preferVelocity { get; set; }
        public float    maxSpeed { get; set; }
        public int            triangle { get; set; }
        public short          navLayer { get; set; }
        public RvoData        rvo { get; set; }
        public float          orientation { get; private set; }
        public        Vector3         pointA         { get; private set; }
        public        Vector3           pointB         { get; private set; }
        public        ActionMode mode           { get; set; }

        public IModelEntity host { get; set; }

        public AnimCollection animCollection { get; }

        public override void Initialize()
        {
        }

        private void calc_position()
        {
            // With no host, the shield keeps its last position and orientation.
            var hit = host;
            if (hit == null)
            {
                return;
            }

            orientation = host.orientation + angle;
            var forward = VectorMath.Rotate(Vector3.forward, orientation);
            var mt      = host.position + forward * distance;
            // An unchanged centre skips the end-point and AOI updates. Orientation has already
            // been refreshed above.
            if (mt == position)
            {
                return;
            }

            position = mt;

            // right is forward turned 90 degrees in the XZ plane. For example, forward (0,0,1)
            // gives right (-1,0,0), so with width 2 pointA is position+(1,0,0) and pointB is
            // position-(1,0,0).
            var right = new Vector3(-forward.z, 0, forward.x);

            pointA = position - right.normalized * width * 0.5f;
            pointB = position + right.normalized * width * 0.5f;

            if (aoi != null)
            {
                // The AOI is refreshed on each move, so area queries such as ShieldHitTestJob see
                // the shield at its new centre.
                aoi.Insert(this);
            }
        }

        public override void Tick(double now)
        {
            calc_position();
            base.Tick(now);
        }

        public float DistanceTo(IMovable tgt)
        {
            return (tgt.position - position).magnitude;
        }

        public void MoveTo(Vector3 coords)
        {
            GlobalLogger.Error("shield move is not available");
        }

        public ShapeShield GetShape()
        {
            // The shape is anchored at the host position, with the shield's orientation and
            // distance, rather than at the computed centre.
            return new ShapeShield
            {
                position = host.position,
                orient   = orientation,
                width    = width,
                distance = distance
            };
        }

        private void do_dispose()
        {
            // Removing the shield from its AOI block on dispose keeps area queries from returning
            // it.
            if (aoiblock != null)
            {
                aoiblock.Remove(this);
            }
        }

        public void SetBroken(IModelEntity broker, IAttackSource src)
        {
            _broker    = broker;
            _attackSrc = src;
        }

        public bool GetBroken(out IModelEntity broker, out IAttackSource src)
        {
            broker = _broker;
            src = _attackSrc;
            // The shield counts as broken only after SetBroken was given a non-null breaker.
            return broker != null;
        }

        protected override void DoDispose(bool disposing)
        {
            do_dispose();
            base.DoDispose(disposing);
        }
    }
}
