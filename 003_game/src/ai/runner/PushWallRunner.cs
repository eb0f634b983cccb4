/*
 * Moves an entity in a straight line from start to end over a set time, pushing lighter entities
 * ahead and stopping at heavier ones. Enter turns off the entity's own collision, saving the
 * status for Exit. It clips the end against the scene with Rayblock at half the wall width and
 * sets a constant velocity. Tick advances by scaled time, capped at 0.1 s per tick and clamped to
 * the distance, and tests each step for entities in the way. tryhit sorts each entity as ignored,
 * pushed along by the same step or blocking.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.mono.data;
using game.mono.range;
using game.physic;
using pure.physic;
using pure.utils.memory;
using pure.utils.mathTools;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.runner
{
    public class PushWallRunner
    {
        public  bool   isDone   { get; private set; }

        /// <summary>
        /// Threshold for treating duration, distance or delta as zero.
        /// </summary>
        private const float EPSOLON = 0.000000001f;
        

        /// <summary>
        /// Extra entities tested against the segment besides those SightData finds.
        /// </summary>
        private IList<IModelEntity> _potentialTargets;
        
        private IModelEntity      _entity;
        
        private IPhysicScene      _scene;

        private float             _duration;

        private TimeScaleType     _scaleType;

        private bool              _stopOnBlock;
    
        private Vector3            _start;
    
        private Vector3            _end;

        private float             _distance;

        private Vector3            _velocity;

        private Vector3            _position;

        /// <summary>
        /// Scaled time passed since Enter; the run ends when it reaches the duration.
        /// </summary>
        private double            _pass;

        /// <summary>
        /// Previous tick time, updated by CalcTime together with _pass.
        /// </summary>
        private double            _prev;

        /// <summary>
        /// Physic status before Enter, restored in Exit.
        /// </summary>
        private PhysicStatus      _cache;

        private float             _wallWidth;
        
        /// <summary>
        /// An entity blocks when its weight plus anti-hit value is at least this power.
        /// </summary>
        private float             _pushPower;
        


        #region property 

        public PushWallRunner SetTime(float length, TimeScaleType type)
        {
            _duration     = length;
            _scaleType    = type;
            return this;
        }

        public PushWallRunner SetEntity(IModelEntity val)
        {
            _entity  = val;
            return this;
        }
        
        public PushWallRunner SetPosition(Vector3  start, Vector3 end)
        {
            _start    = start;
            _end      = end;
            return this;
        }

        public PushWallRunner SetPotentialTargets(IList<IModelEntity> value)
        {
            _potentialTargets = value;
            return this;
        }

        public PushWallRunner SetStopOnBlock(bool val)
        {
            _stopOnBlock  = val;
            return this;
        }

        public PushWallRunner SetWallWidth(float val)
        {
            _wallWidth = val;
            return this;
        }

        public PushWallRunner SetPushPower(float val)
        {
            _pushPower = val;
            return this;
        }

        #endregion
        
        /// <summary>
        /// Setters must run before this. It returns this and may finish at once when duration or
        /// clipped distance is near zero.
        /// </summary>
        public PushWallRunner Enter(double now)
        {
            _scene             = _entity.navScene;
            _cache             = _entity.physicStatus;
            var status         = _cache;
            status.useCollide  = false;
            _entity.physicStatus = status;
            isDone             = false;
            float speed        = 0;
            // Speed comes from the unclipped distance. E.g. 10 units over 2 s gives 5; if Rayblock
            // clips the end to 6 units, the wall reaches it after 1.2 s but runs until the
            // duration passes, held at the end.
            if (_duration          > EPSOLON)
            {
                speed              = (_end - _start).magnitude / _duration;
            }

            if (_scene != null)
            {
                _scene.Rayblock(_start, _end, _wallWidth * 0.5f, out var dst, out var a_block);
                _end = dst;   
            }
            

            Vector3 off        = _end - _start;
            _distance          = off.magnitude;

            if (_duration <= EPSOLON ||
                _distance < EPSOLON)
            {
                // 距离过近被卡住的情况下设置终点， 避免完成后有一个弹起效果
                move_to(_end);
                isDone         = true;
            }
            else
            {
                // 起点 卡入墙体中的情况，先矫正起点
                move_to(_start);
                _position      = _start;
                _pass          = 0;
                _prev          = now;
                // Unit direction times speed.
                _velocity      = off * speed / _distance;    
            }
            return this;
        }

        /// <summary>
        /// _position keeps the world point; in a dynamic scene the entity is moved to the point
        /// converted into the scene's local space.
        /// </summary>
        private void move_to(Vector3 v)
        {
            _position = v;
            if (_scene != null && _scene.@dynamic)
            {
                v = _scene.worldToLocal.MultiplyPoint(v);
            }
            _entity.MoveTo(v);
        }

        public void Tick(double now, TimeScale scale)
        {
            float delta    = (float)scale.CalcTime(now, _scaleType, ref _prev, ref _pass);
            // 手机状态下，项目重最小化后回到游戏中，会有一个短时间内的 时间突变
            if (delta > 0.10f)
            {
                delta = 0.10f;
            }

            // A zero delta returns before the done check, so nothing changes on such ticks.
            if (delta < EPSOLON)
            {
                return;
            }
            
            if (isDone)
            {
                return;
            }
            
            Vector3 next = _velocity * delta + _position;
            // Measured from the start, so the wall never passes the clipped end.
            if ((next - _start).magnitude > _distance)
            {
                next = _start + _velocity.normalized * _distance;
            }

            bool collide = collide_test(_position, next, out Vector3 dst);
                    
            if (collide)
            {
                next = dst;
            }
                   
            move_to(next);

            if (collide && _stopOnBlock)
            {
                isDone   = true; return;
            }

            // Completion is decided by elapsed time, not by reaching the end.
            if (_pass >= _duration)
            {
                isDone   = true;
            }
        }



        /// <summary>
        /// The segment is extended by the mover's radius, and entities behind the start along the
        /// move direction are skipped.
        /// </summary>
        private bool collide_test(Vector3 from, Vector3 to, out Vector3 dst)
        {
            using (RecycleListVO<IModelEntity> li = default)
            {
                using (RecycleListVO<IModelEntity> enable = default)
                {
                    dst = to;
                    Vector2 src            = VectorMath.ToVec2(from);
                    Vector2 off            = VectorMath.ToVec2(to) - src;
                    // A step shorter than 0.00001 on the plane tests nothing and leaves dst at
                    // from.
                    if (off.magnitude < 0.00001f)
                    {
                        dst                = from;
                        return false;   
                    }
                    
                    off                    = off.normalized;
                    
                    var direction          = (to - from).normalized;
                    var list               = li.list;
                    to                     += direction * _entity.radius;
                    SightData.GetEnityOnSegment(from, to, _wallWidth, list, SightWork.Hit);
                    if (_potentialTargets != null)
                    {
                        foreach (var en in _potentialTargets)
                        {
                            if (SightData.OnSegment(from, to, _wallWidth, en, SightWork.Hit))
                            {
                                list.Add(en);    
                            }
                        }   
                    }
                    
                    var  eList             = enable.list;

                    for (int i = 0; i < list.Count; i++)
                    {
                        var en         = list[i];

                        if (en == _entity)
                        {
                            continue;
                        }

                        hit_result result = tryhit(en, _pushPower);

                        if (result == hit_result.Ignore)
                        {
                            continue;
                        }

                        // A blocker ends the test with dst at from, and pushes are only applied
                        // after the loop, so nothing is pushed on a blocked step.
                        if (result == hit_result.kBlock)
                        {
                            dst        = from;
                            return true;
                        }
                        
                        Vector2 prefix    = VectorMath.ToVec2(en.position);
                        if (VectorMath.Dot(off, (prefix - src).normalized) < 0)
                        {
                            continue;
                        }
                        eList.Add(en);
                    }

                    foreach (var en in eList)
                    {
                        // Each pushed entity moves by the wall's step plus its own radius along
                        // the move direction.
                        var  pos      = en.position + (dst - from) + direction * en.radius;
                        en.MoveTo(pos);
                    }
                    return  false;
                }   
            }

        }
        


        /// <summary>
        /// E.g. weight 3 and anti-hit 2 block a power of 5 but are pushed by 6; entities that
        /// cannot be pushed always block.
        /// </summary>
        private static hit_result tryhit(IModelEntity en, float p)
        {
            if (en == null || 
                !en.active || 
                !en.visible ||
                en.willDispose ||
                en.isDisposed)
            {
                return hit_result.Ignore;
            }

            if (en.mode == ActionMode.Dead ||
                en.mode == ActionMode.Execute ||
                en.mode == ActionMode.InActivate)
            {
                return hit_result.Ignore;
            }

            var data = en.data;
            if (data == null)
            {
                return hit_result.Ignore;
            }
            if (!data.canPush)
            {
                return hit_result.kBlock;
            }

            if (en.physic.weight + en.antiHit.Get() >= p)
            {
                return hit_result.kBlock;
            }
            return hit_result.kPush;
        }

        private enum hit_result : int
        {
            Ignore = 0,
            kPush  = 1,
            kBlock = 2,
        }
        
        /// <summary>
        /// Restores the cached physic status and drops all references.
        /// </summary>
        public void Exit()
        {
            if (_entity != null)
            {
                _entity.physicStatus = _cache;
            }
            _cache       = default(PhysicStatus);
            _entity      = null;
            _scene       = null;
            _potentialTargets = null;
        }

    }
    
    
}
