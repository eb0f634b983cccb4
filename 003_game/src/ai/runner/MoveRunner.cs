/*
 * Moves an IMovable along an array of waypoints one segment at a time and leaves the per-tick step
 * to subclasses. Preset supplies the waypoints, start time and index. Enter turns off the entity's
 * geometry flag, keeping the earlier physics status for Exit, and then either arrives at once or
 * starts the first segment. Tick turns wall time into a delta for Calc, which moves the entity,
 * calls TurnPoint at each waypoint and Arrive after the last. MoveRunner_Path3D places the entity
 * directly and walks as many waypoints per tick as the step distance covers.
 */
using game.ai.entity;
using game.physic;
using pure.database.tree;
using pure.physic;
using pure.ticker;
using pure.utils.animation;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.runner
{
    public abstract class MoveRunner_Path : IRunner
    {
        public bool updateAnim;
        public bool blockAtEnd;
        protected Vector3[] path;
        protected CompStatus status;
        protected int currIndex;
        protected float totalPass;
        protected double prevtime;
        protected IMovable entity;
        protected ISpeedSource speedSource;

        protected Vector3 start { get; private set; }
        protected Vector3 destiny { get; private set; }
        
        protected float segmentLength { get; private set; }

        public void Set(IMovable val)
        {
            Set(val,null);
        }
        public void Set(IMovable val,ISpeedSource speed)
        {
            entity = val;
            speedSource = speed;
        }

        public void Preset(Vector3[] val,double time,int index)
        {
            path = val;
            prevtime = time;
            currIndex = index;
        }
        
        public virtual void Enter()
        {
            _pause = false;
            status = CompStatus.RUNING;
            _status = entity.physicStatus;
            var _ = _status;
            _.useGeometry = false;
            entity.physicStatus = _;
            if (reachEnd)
            {
                destiny = path[path.Length-1];
                Arrive();
            }
            else
            {
                TurnPoint();
            }
            SetRunAnimation(status!=CompStatus.COMPLETE);
        }
        public void Tick(double now)
        {
            if (_pause)return;
            if (path!=null)
            {
                if (status == CompStatus.RUNING)
                {
                    // A prevtime of -1, set by Preset or Resume, means the previous time is
                    // unknown; this tick then gets a zero delta and later ticks use the real gap.
                    if (prevtime.Equals(-1)) prevtime = now;
                    Calc(now - prevtime);
                    prevtime = now;
                }
            }
        }

        public virtual void Pause()
        {
            _pause = true;
        }

        public virtual void Resume()
        {
            prevtime = -1;
            _pause = false;
        }

        protected abstract void Calc(double delta);

        /// <summary>
        /// start is the entity's current position, not the previous waypoint, and waypoints equal
        /// to it are skipped. From (0,0,0) with points (0,0,0) and then (3,0,4), the first is
        /// skipped and segmentLength is 5.
        /// </summary>
        protected void TurnPoint()
        {
            do
            {
                if (reachEnd)
                {
                    Arrive();
                    break;
                }
                start = entity.localPosition;
                var p = path[currIndex++];
                segmentLength = (start - p).magnitude;
                destiny = p;
                totalPass = 0;
            } while (destiny == start);
            
        }

        /// <summary>
        /// Snaps to the final point and zeroes velocity only when moveToDestinty is true; the
        /// status becomes complete either way.
        /// </summary>
        protected virtual void Arrive()
        {
            if (moveToDestinty)
            {
                entity.MoveTo(destiny);
                entity.velocity = Vector3.zero;
            }
            SetRunAnimation(false);
            status = CompStatus.COMPLETE;
        }
        
        protected virtual bool moveToDestinty=>true;

        protected void SetRunAnimation(bool val)
        {
            if (!updateAnim)return;
            var ent = entity as IModelEntity;
            if (ent==null) return;
            new AnimatorSetJob().SetBool(ent, AnimatorType.IsRunning, val);
        }
        
        /// <summary>
        /// TurnPoint has already moved currIndex past the current destiny, so this is true while
        /// heading to the last waypoint.
        /// </summary>
        protected bool reachEnd=>currIndex>=path.Length;
        public virtual void Exit()
        {
            // Restores the physics status saved in Enter before dropping the entity.
            if(entity!=null)entity.physicStatus = _status;
            entity = null;
            path = null;
            currIndex = 0;
            status = CompStatus.COMPLETE;
        }

        public bool Done => status == CompStatus.COMPLETE;
        
        private bool _pause;
        private PhysicStatus _status;
    }
    
    public class MoveRunner_Path3D : MoveRunner_Path
    {
        static public MoveRunner_Path3D Get()
        {
            return RunnerPool<MoveRunner_Path3D>.Get();
        }
        protected override void Calc(double timepass)
        {
            // Example: speed 2 and a 0.5 delta give pass 1. With the destiny 0.4 away, the entity
            // reaches it, turns to the next point and has 0.6 left for that segment.
            float speed = speedSource != null ? speedSource.Calculate() : entity.speed;
            float time = (float)timepass;
            float pass = speed * time;
            Vector3 p = entity.localPosition;
            Vector3 nx = p;
            while (pass > 0)
            {
                Vector3 v = destiny - nx;
                float d = v.magnitude;
                if (pass < d)
                {
                    // A destiny within 0.01 horizontally counts as reached even when pass is
                    // shorter, so a mostly vertical gap is closed by snapping.
                    if (VectorMath.ToVec2(v).magnitude > 0.01f)
                    {
                        v = v.normalized * pass;
                        nx += v;
                        break;
                    }
                }
                
                if (reachEnd)
                {
                    Arrive();
                    return;
                }

                nx = destiny;
                TurnPoint();
                pass -= d;
            }
            
            look_at(nx);
            entity.MoveTo(nx);
            // velocity holds this tick's displacement, not a per-second rate.
            entity.velocity = nx-p;
        }

        private void look_at(Vector3 p)
        {
            var ent = entity as IRotatable;
            if (ent!=null)
            {
                // Only the horizontal direction counts, and a zero direction leaves orientation
                // unchanged; with a nav scene the result is converted to a world orientation.
                var v = VectorMath.ToVec2(p - entity.localPosition);
                if (v == Vector2.zero) return;
                float s = VectorMath.CalcOrientV2(v);
                if (entity.navScene!=null)
                {
                    s = entity.navScene.LocalToWorldOrient(s);
                }
                ent.orientation = s;
            }
        }
        public override void Exit()
        {
            base.Exit();
            RunnerPool<MoveRunner_Path3D>.Release(this);
        }
    }
}
