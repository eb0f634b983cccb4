/*
 * Steers an entity along waypoints through RVO avoidance instead of placing it. Each Calc sets
 * preferVelocity and maxSpeed and leaves the actual motion to whatever reads them. Progress is
 * measured from where the entity really is, with distance travelled summed from the previous
 * tick's position. Enter adds the UseRvo flag on top of the status the base class set. Exit puts
 * that cached status back before the base class restores the one from before Enter.
 */
using game.ai.entity;
using game.physic;
using pure.database.tree;
using pure.physic;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.runner
{
    public class MoveRunner_RVO : MoveRunner_Path
    {
        static public MoveRunner_RVO Get()
        {
            return RunnerPool<MoveRunner_RVO>.Get();
        }

        private Vector3 _prev;
        
        public override void Enter()
        {
            base.Enter();
            _rvocache = entity.physicStatus;
            entity.physicStatus = (PhysicStatus)((PhysicMode)_rvocache | PhysicMode.UseRvo);
            _prev = entity.localPosition;
            entity.preferVelocity = Vector3.zero;
            entity.velocity = Vector3.zero;
        }


        private bool is_bypassable(int index)
        {
            return !(blockAtEnd && index==path.Length-1);
        }
        protected override void Calc(double timepass)
        {
            float speed = speedSource!=null ? speedSource.Calculate() : entity.speed;
            float time = (float) timepass;
            float pass = speed *time;
            Vector3 p = entity.localPosition;
            totalPass += (p - _prev).magnitude;
            Vector3 nx = p;
            // Computed from the current segment, and again after each turn point.
            var dir = (VectorMath.ToVec2(destiny - start)).normalized;
            while (pass > 0)
            {
                var destVector = (destiny - nx);
                float d = destVector.magnitude;
                bool nextTurnPoint = pass >= d;
                // A waypoint is also passed early in three cases. The first is when the entity has
                // travelled the segment length plus its radius, unless is_bypassable rejects
                // currIndex. The others are when the waypoint lies behind it along the segment
                // direction, or within 0.1 horizontally.
                if (!nextTurnPoint && is_bypassable(currIndex) && totalPass>=segmentLength+entity.radius)
                {
                    nextTurnPoint = true;
                }

                if (!nextTurnPoint)
                {
                    var v2 = VectorMath.ToVec2(destiny - nx).normalized;
                    if (VectorMath.Dot(dir,v2)<0)
                    {
                        nextTurnPoint = true;
                    }
                    else if (VectorMath.ToVec2(destiny - nx).magnitude<0.1f)
                    {
                        nextTurnPoint = true;
                    }
                }
                
                if (nextTurnPoint)
                {
                    if (reachEnd)
                    {
                        Arrive();
                        return;
                    }

                    nx = destiny;
                    TurnPoint();
                    dir = (VectorMath.ToVec2(destiny - start)).normalized;
                    // When a turn is forced before the step covers d, pass goes negative and the
                    // loop ends; pass 0.5 with d 2 leaves -1.5.
                    pass -= d;
                }
                else
                {
                    break;
                }
            }
            // Within 3 of the segment the entity aims at the waypoint; farther off it aims at the
            // nearest point on the segment to rejoin it.
            var prefer = (VectorMath.DistanceToSegment(p, start, destiny) < 3.0f ? destiny : VectorMath.NearestToSegment(p, start, destiny)) - p;
            entity.preferVelocity = prefer*1000;
            entity.maxSpeed = speed;
            
            update_orient(VectorMath.ToVec2(prefer).normalized,time);
            _prev = p;
        }

        private void update_orient(Vector2 prefer,float delta)
        {
            var ent = entity as IRotatable;
            if (ent==null) return;
            var localScene = entity.navScene;
            var velocity = entity.velocity;
            // Facing turns only when the actual velocity is within about 45 degrees of the
            // preferred direction (a dot of at least 0.7) and the entity moved at least 0.01 this
            // tick.
            if (VectorMath.Dot(prefer,VectorMath.ToVec2(velocity).normalized)<0.7f) return;
            if (velocity.magnitude * delta < 0.01) return;
            if (localScene!=null && localScene.@dynamic)
            {
                velocity = localScene.localToWorld.MultiplyVector(velocity);
            }
            Vector2 v = VectorMath.ToVec2(velocity);
            float s = VectorMath.CalcOrientV2(v.normalized);
            // Each call turns 20 percent of the way toward the target angle; from 0 toward 90 it
            // gives 18.
            ent.orientation = Mathf.LerpAngle(ent.orientation,s, 0.2f);
        }

        public override void Pause()
        {
            base.Pause();
            var _ = entity.physicStatus;
            _.useRvo = false;
            entity.physicStatus = _;
        }

        public override void Resume()
        {
            base.Resume();
            var _ = entity.physicStatus;
            _.useRvo = true;
            entity.physicStatus = _;
        }

        protected override bool moveToDestinty=>false;

        private PhysicStatus _rvocache;

        private void clear_rvo()
        {
            if (entity!=null)
            {
                entity.physicStatus = _rvocache ;
                entity.preferVelocity = Vector3.zero;
                entity.velocity = Vector3.zero;
                entity.maxSpeed = 0;
            }
        }

        public override void Exit()
        {
            // clear_rvo must run before base.Exit because base.Exit clears entity; the base then
            // writes the status from before Enter over the cached one.
            clear_rvo();
            blockAtEnd = false;
            base.Exit();
            RunnerPool<MoveRunner_RVO>.Release(this);
        }
    }
}
