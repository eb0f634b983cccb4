/*
 * Moves an entity straight toward a destination a callback gives each frame, pushing it through
 * the nav scene instead of following a path, with RVO off. Update refreshes speed, asks the
 * callback for the target and, once a non-zero direction appears, enters running mode and advances
 * the entity by speed times elapsed time. After each successful push, calc_collide splits overlaps
 * with nearby entities by their collide levels, and the facing may come from the camera operator.
 * SetEntity and SetGetDestinyCallBack must precede Enter; Exit zeroes the entity's motion.
 */
using game.ai.auxliliary;
using game.ai.entity;
using game.cam;
using game.manager;
using game.mono.data;
using game.mono.range;
using game.physic;
using game.scene;
using pure.physic;
using pure.stateMachine;
using pure.ticker;
using pure.utils.animation;
using pure.utils.debug;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.runner
{
    public class PushMoveRunner 
    {
        /// <summary>
        /// Returning false means there is no destination this frame, and Update then does nothing.
        /// </summary>
        public delegate bool GetDestinyCallBack(IModelEntity entity, out Vector3 dst);
        
        /// <summary>
        /// Time of the last push that actually moved the entity; the running flag stays on for 0.3
        /// s after it.
        /// </summary>
        private double              _prevMoveTime;  
        
        /// <summary>
        /// Once set it stays true until clear runs in Enter or Exit.
        /// </summary>
        private bool                _runingMode;
        
        /// <summary>
        /// -1 means no previous step; Update seeds it with now, so the first step has delta 0 and
        /// moves nothing. Pause resets it, so paused time is not counted as travel.
        /// </summary>
        private double              _advanceTime    = -1;

        private IModelEntity        _entity;
        
        private SpeedSource         _source         = new SpeedSource();

        private GetDestinyCallBack  _getDestinyCallBack;
        
        private bool                _updateAnim     = false;

        private bool                _updateOrient   = true;
        
        
        
        public PushMoveRunner SetUpdateAnimator(bool val)
        {
            _updateAnim = val;
            return this;
        }

        public PushMoveRunner SetUpdateOrient(bool val)
        {
            _updateOrient = val;
            return this;
        }
        
        
        public PushMoveRunner SetGetDestinyCallBack(GetDestinyCallBack call)
        {
            _getDestinyCallBack = call;
            return this;
        }

        
        
        
        /// <summary>
        /// Update copies entity.speed into the speed source before every move, so the speed passed
        /// here is replaced before advance reads it.
        /// </summary>
        public PushMoveRunner SetEntity(IModelEntity val, float speed)
        {
            _entity = val;
            _source.entity = val;
            _source.origin = speed;
            return this;
        }

        private void update_speed()
        {
            if (_entity != null)
            {
                _source.origin = _entity.speed;
            }
        }

        /// <summary>
        /// Reads _entity.time, so SetEntity must run first; clears the Block animator int when
        /// animation is on and turns RVO off.
        /// </summary>
        public void Enter()
        {
            clear();
            if (_updateAnim)
            {
                AnimatorSetJob job = default;
                job.SetInt(_entity, AnimatorType.Block, 0); 
            }

            _prevMoveTime = _entity.time.time;
            set_animator_status(false);
            PhysicStatus status = _entity.physicStatus;
            status.useRvo       = false;
            _entity.physicStatus = status;

        }

        public void Update(double now)
        {
            update_speed();
            if (_getDestinyCallBack == null)
            {
                GlobalLogger.Error($"{this} has not GetDestinyCallback");
                return;
            }
            
            if (_getDestinyCallBack(_entity, out var to))
            {
                Vector3 dir = to - _entity.position;
            
                // Exact comparison against the -1 sentinel set by clear and Pause.
                if (_advanceTime.Equals(-1))
                {
                    _advanceTime = now;
                }

                if (!_runingMode)
                {
                    if (dir != Vector3.zero)
                    {
                        _runingMode   = true;
                        _prevMoveTime = now;
                        set_animator_status(true);
                    }
                }
            
                if (_runingMode)
                {
                    do_move(now, dir);    
                }
            }
            
        }

        /// <summary>
        /// Zeroes the entity's velocities but keeps running mode.
        /// </summary>
        public void Pause()
        {
            _advanceTime = -1;
            if (_entity != null)
            {
                _entity.velocity = Vector3.zero;
                _entity.preferVelocity = Vector3.zero;
            }
        }
 
        #region move 
    
        private void do_move(double now, Vector3 dir)
        {
            // Delta is the time since the previous step, and that step's time becomes the new
            // reference.
            var delta    = now - _advanceTime;
            _advanceTime = now;
            advance(dir, delta, now);    
        }
    
        
        

        private void advance(Vector3 dir, double delta, double now)
        {
            IPhysicScene scene = _entity.navScene;
            if (scene == null) { return; }
            
            if (_entity.mode == ActionMode.Dead)
            {
                return;
            }

            // No movement while any special scene mode is on.
            if (SceneManager.specialMode != SceneSpecialMode.None) {
                return; 
            }
            
            float speed      = _source.Calculate();
            
            var nextPosition = Vector3.zero;

            // A radius of 0.01 or less falls back to 0.3 for the push test.
            float radius     = _entity.radius;
            if (radius <= 0.01)
            {
                radius = 0.3f;
            }

            // A push needs the target over 0.5 away, a successful TryPush, a non-NaN result and an
            // actual change of position. The step is speed times delta, e.g. speed 4 and delta
            // 0.05 give 0.2.
            if (dir.magnitude > 0.5f && scene.TryPush(_entity.localPosition, dir.normalized, radius,
                                                      (float) (speed * delta), 
                                                      out nextPosition) &&
                !VectorMath.IsNaN(nextPosition) && nextPosition != _entity.localPosition)
            {
                // Recording now here makes the running check below true after every successful
                // push.
                _prevMoveTime         = now;
                nextPosition          = calc_collide(nextPosition);
                _entity.MoveTo(nextPosition);

                if (_updateOrient)
                {
                    var io = _entity.io;
                    CameraCalcArgs args = new CameraCalcArgs()
                    {
                        camPos    = io.cameraPosition,
                        camRotate = io.cameraRotate,
                        offset    = dir,
                    };
                    
                    // The facing is computed by the camera operator from the camera position,
                    // rotation and move direction.
                    _entity.orientation = _entity.io.cameraOperator.CalcOrientation(_entity, args);
                }
                
                set_animator_status((now - _prevMoveTime) < 0.3f);   
            } 
            else
            {
                if (VectorMath.IsNaN(nextPosition))
                {
                    GlobalLogger.Error($"adva errorat pos={VectorMath.ToStringF(_entity.position)} dir ={VectorMath.ToStringF(dir)}, sp ={speed * delta} dst={VectorMath.ToStringF(nextPosition)}");
                }
                // A failed push clears the preferred velocity and max speed; the running flag
                // still holds until 0.3 s after the last move.
                _entity.preferVelocity = Vector3.zero;
                _entity.maxSpeed       = 0;
                set_animator_status((now - _prevMoveTime) < 0.3f);
            } 
        }



        /// <summary>
        /// Returns pos unchanged when collision is off or there is no AOI; otherwise it checks
        /// entities in a 5×5 area centered on pos.
        /// </summary>
        private Vector3 calc_collide(Vector3 pos)
        {
            var status = _entity.physicStatus;
            
            if (!status.useCollide)
            {
                return pos;
            }
            
            var aoi    = SceneCenter.aoi;
            if (aoi == null)
            {
                return pos;
            }
            
            using (RecycleListVO<IModelEntity> list = default)
            {
                var li = list.list;
                var rect = new Rect
                {
                    width = 5,
                    height = 5,
                    position = VectorMath.ToVec2(pos) - new Vector2(2.5f, 2.5f)
                };
                aoi.GetObjectInArea(rect, li, new aio_filter(_entity));

                float level1 = _entity.physic.collideLevel;

                for (int i = 0; i < li.Count; i++)
                {
                    IModelEntity en = li[i];
                    // The offset points from the mover to the other entity on the plane; overlap
                    // exists when it is shorter than the sum of radii.
                    Vector2 off  = VectorMath.ToVec2(en.localPosition - pos);
                    float   diss = en.radius + _entity.radius;
                    float mag    = off.magnitude;
                    if (mag > diss)
                    {
                        continue;
                    }

                    // Becomes the overlap vector, e.g. radii 0.5 and 0.5 with distance 0.6 give an
                    // overlap of length 0.4.
                    off   = off.normalized * (diss - mag);
                    // The other's level is lowered by 5 and floored at 0. Each side takes the
                    // other's share of the levels, so the mover steps back by p2 / (level1 + p2),
                    // e.g. levels 10 and 9 give p2 = 4 and a mover share of 4/14 ≈ 0.29. Equal
                    // values split the overlap in half, which also avoids dividing by zero when
                    // both are 0.
                    float p2 = en.physic.collideLevel - 5f;
                    if (p2 < 0)
                    {
                        p2 = 0;
                    }
                    float per1;
                    float per2;
                    if (level1.Equals(p2))
                    {
                        per1 = 0.5f;
                        per2 = 0.5f;
                    }
                    else
                    {
                        float total = level1 + p2;
                        per1 = p2 / total;
                        per2 = level1 / total;
                    }

                    // The mover steps back and the other is pushed forward, and pos changes inside
                    // the loop, so later neighbors are measured from the adjusted position.
                    pos                     -= VectorMath.ToVec3(off * per1);
                    en.MoveTo(en.localPosition + VectorMath.ToVec3(off * per2));

                }
                return pos;
            }
        }
        #endregion


        /// <summary>
        /// Rejects self, disposed, inactive or non-colliding entities, those on another nav layer,
        /// and those that are InActivate, Dead or Execute.
        /// </summary>
        private struct aio_filter : IAOIPredicator<IModelEntity>
        {
            private IModelEntity _me;

            public aio_filter(IModelEntity me)
            {
                _me = me;
            }
            bool IAOIPredicator<IModelEntity>.Check(IModelEntity en)
            {
                if (en == _me) { return false; }
                if (en.isDisposed || !en.active || !en.physicStatus.useCollide) { return false; }
                if (en.navLayer != _me.navLayer) { return false; }

               var result = en.mode != ActionMode.InActivate &&
                      en.mode != ActionMode.Dead && 
                      en.mode != ActionMode.Execute;
               return result;
            }
        }
        
    
        
        /// <summary>
        /// Does nothing unless animation updates were enabled.
        /// </summary>
        private void set_animator_status(bool val)
        {
            if (!_updateAnim)
            {
                return;
            }
            AnimatorSetJob job = default;
            job.SetBool(_entity, AnimatorType.IsRunning, val);
        }
        
        /// <summary>
        /// Turns RVO off, zeroes velocities and max speed, then drops the entity, callback and
        /// animation flag.
        /// </summary>
        public void Exit()
        {
            if (_entity != null)
            {
                var status           = _entity.physicStatus;
                status.useRvo        = false;
                _entity.physicStatus = status; 
                _entity.velocity           = Vector3.zero;
                _entity.preferVelocity     = Vector3.zero;
                _entity.maxSpeed           = 0;
                _entity                    = null;
            }
            clear();
            _source.Reset();
            _getDestinyCallBack = null;
            _updateAnim = false;
        }

        /// <summary>
        /// Returns both times to the -1 sentinel and leaves running mode.
        /// </summary>
        private void clear()
        {
            _prevMoveTime = -1;
            _advanceTime  = -1;
            _runingMode   = false;
        }
    }
}
