/*
 * Moves an entity in a straight dash from a start point to an end point over a set time, and moves
 * an entity along a jump path with tweened motion and animation. RushRunner is set up through its
 * chained setters. Enter then clips the dash against the navigation scene, Tick advances it each
 * frame until isDone, and Exit restores the entity's physics status. TweenJumpRunner is taken from
 * a pool, given a path with Set, splits that path into segments at block points and runs a small
 * state machine of waits and tweens through Tick until Done. After that, Exit returns it to the
 * pool. Both runners cache the entity's physicStatus on entry and put it back on exit.
 */
using pure.database;
using pure.database.tree;
using pure.physic;
using pure.ticker;
using pure.utils.timeScale;
using System;
using System.Collections.Generic;
using game.ai.entity;
using UnityEngine;
using pure.utils.memory;
using game.lua;
using game.ai.firefx;
using game.physic;
using game.mono.range;
using game.ai.machine;
using game.manager;
using game.mono.data;
using pure.stateMachine;
using pure.utils.animation;
using pure.utils.mathTools;

namespace game.ai.runner
{
    /// <summary>
    /// The setters must be called before Enter, which reads the entity, the positions, the duration
    /// and the mode. Exit must follow so that the entity gets its physics status back.
    /// </summary>
    public class RushRunner
    {
        /// <summary>
        /// Bit flags. UseCollide turns on per-tick collision tests against other entities and sets
        /// the entity's own useCollide flag for the dash. KeepAsCollide lets the dash continue
        /// after hitting an entity instead of ending there.
        /// </summary>
        [Flags]
        public enum Mode
        {
            [System.ComponentModel.Description("开启碰撞")]
            UseCollide = 1 << 0,
            [System.ComponentModel.Description("碰撞后继续")]
            KeepAsCollide = 1 << 1
        }

        /// <summary>
        /// Durations, distances and time steps at or below this value are treated as zero.
        /// </summary>
        private const float EPSOLON = 0.000000001f;

        /// <summary>
        /// Extra entities that are tested for collision as well as those found on the segment. This
        /// may be null.
        /// </summary>
        private IList<IModelEntity>         _potentialTargets  = null;
        private IModelEntity                _entity            = null;
        private IPhysicScene                _scene             = null;
        private float                       _duration          = 0f;
        private TimeScaleType               _scaleType         = default;
        private Mode                        _mode              = default;
        private Vector3                     _start             = Vector3.zero;
        private Vector3                     _end               = Vector3.zero;
        private int                         _buffId            = 0;
        private bool                        _hasBuff           = false;
        /// <summary>
        /// Records whether the scene raycast in Enter was blocked. Together with _layoff, it
        /// decides whether fire_collide applies the buff.
        /// </summary>
        private bool                        _collide           = false;
        private int                         _layoff            = 0;
        /// <summary>
        /// Length of the dash after the scene has clipped it. Tick never moves the entity farther
        /// than this from _start.
        /// </summary>
        private float                       _distance          = 0f;
        /// <summary>
        /// Keeps the speed of the unclipped path but points along the clipped one, so a shortened
        /// dash reaches its end early rather than slowing down.
        /// </summary>
        private Vector3                     _velocity          = Vector3.zero;
        /// <summary>
        /// World-space position along the dash. Only the value handed to the entity is converted.
        /// </summary>
        private Vector3                     _position          = Vector3.zero;
        /// <summary>
        /// _pass is the scaled time passed since Enter and _prev is the last raw time.
        /// scale.CalcTime updates both by reference.
        /// </summary>
        private double                      _pass              = 0;
        private double                      _prev              = 0;
        /// <summary>
        /// The entity's physics status before Enter, put back in Exit.
        /// </summary>
        private PhysicStatus                _cache             = 0;

        public bool isDone { get; private set;}

        public RushRunner SetTime(float length, TimeScaleType type)
        {
            _duration  = length;
            _scaleType = type;
            return this;
        }

        public RushRunner SetCollide(Mode value)
        {
            _mode = value;
            return this;
        }

        public RushRunner SetBuff(int val)
        {
            _buffId     = val;
            // Any value other than -1 enables the buff on collision.
            _hasBuff    = _buffId != -1;
            return this;
        }

        public RushRunner SetEntity(IModelEntity val)
        {
            _entity = val;
            return this;
        }

        public RushRunner SetPosition(Vector3 start, Vector3 end)
        {
            _start = start;
            _end   = end;
            return this;
        }

        public RushRunner SetPotentialTargets(IList<IModelEntity> value)
        {
            _potentialTargets = value;
            return this;
        }

        /// <summary>
        /// Speed comes from the full start-to-end distance before the scene may shorten the path.
        /// Example: start (0,0,0), end (10,0,0) and duration 1 give speed 10. If Rayblock stops the
        /// path at (4,0,0), _distance is 4 and the entity reaches that point after 0.4 of scaled
        /// time. It then stays there until _pass reaches 1.
        /// </summary>
        public RushRunner Enter(double now)
        {
            _scene                         = _entity.navScene;
            // Cached so that Exit can restore it. Only useCollide changes for the dash.
            _cache                         = _entity.physicStatus;
            var status                     = _cache;
            status.useCollide              = (_mode & Mode.UseCollide) != 0;
            _entity.physicStatus           = status;
            isDone                         = false;

            float speed = 0f;
            if(_duration > EPSOLON)
            {
                speed = (_end - _start).magnitude / _duration;
            }

            if(_scene != null)
            {
                // Rayblock clips the end point to where the entity's radius first meets the scene.
                // Its hit flag and layer value are kept for fire_collide.
                _collide = _scene.Rayblock(_start, _end, _entity.radius, out var dst, out _layoff);
                _end      = dst;
            }

            var delta = _end - _start;
            _distance = delta.magnitude;
            // A dash with zero duration or zero length completes at once: the entity is placed at
            // the end and the buff check runs immediately.
            if(_duration <= EPSOLON || _distance < EPSOLON)
            {
                move_to(_end);
                fire_collide();
                isDone = true;
            }
            else
            {
                move_to(_start);
                _position  = _start;
                _pass      = 0;
                _prev      = now;
                _velocity  = delta * speed / _distance;
            }
            return this;
        }

        /// <summary>
        /// Keeps _position in world space. When the scene is dynamic, the entity is handed the
        /// point in the scene's local space through worldToLocal.
        /// </summary>
        private void move_to(Vector3 v)
        {
            _position = v;
            if(_scene != null && _scene.dynamic)
            {
                v = _scene.worldToLocal.MultiplyPoint(v);
            }
            _entity.MoveTo(v);
        }

        /// <summary>
        /// The buff is applied only when one is set, the scene ray was blocked with a positive
        /// _layoff, and the entity is still set. The entity is both the source and the target of
        /// the buff.
        /// </summary>
        private void fire_collide()
        {
            if(!_hasBuff)
            {
                return;
            }
            if(!_collide || _layoff <= 0)
            {
                return;
            }
            if(_entity == null)
            {
                return;
            }
            var res = BridgeSkillUtils.ExcuteBuff(_entity.id, _entity.id, _buffId, BuffExecuteReason.None);
            // If the buff kills the entity, its animator is switched to the dead state and its
            // mode is set to Dead.
            if(res.isTargetDead)
            {
                new AnimatorSetJob().SetInt(_entity, AnimatorType.Block, 0);
                new AnimatorSetJob().SetBool(_entity, AnimatorType.IsDead, true);
                _entity.mode = ActionMode.Dead;
            }
        }

        public void Tick(double now, TimeScale scale)
        {
            // CalcTime advances _prev and _pass. The cap below limits only this movement step, not
            // _pass.
            var dt = (float)scale.CalcTime(now, _scaleType, ref _prev, ref _pass);
            if(dt > 0.1)
            {
                // Example: at speed 10, a long frame moves the entity no more than 1 unit.
                dt = 0.1f;
            }

            if(dt < EPSOLON)
            {
                return;
            }

            if(isDone)
            {
                return;
            }


            var spd     = _velocity * dt;
            var dst     = spd + _position;
            var dist    = (dst - _start).magnitude;
            bool over   = false;
            // Past the dash length, the destination snaps to the exact end of the clipped path and
            // over records that the end was reached this tick.
            if(dist > _distance)
            {
                dst  = _start + _velocity.normalized * _distance;
                over = true;
            }

            var check = dst;
            // Short-circuits so that collide_test runs only when UseCollide is set. On a hit,
            // check holds the stopping point.
            var findC = (_mode & Mode.UseCollide) != 0 && collide_test(_position, dst, out check);
            if(findC)
            {
                dst = check;
            }

            move_to(dst);

            // Hitting an entity ends the dash at once unless KeepAsCollide is set. No buff is
            // applied on this path.
            if(findC && (_mode & Mode.KeepAsCollide) == 0)
            {
                isDone = true;
                return;
            }

            // The buff fires only if this tick reached the end of the clipped path. Otherwise the
            // dash just ends when its scaled time is used up.
            if(_pass >= _duration)
            {
                if(over)
                {
                    fire_collide();
                }
                isDone = true;
            }
        }

        /// <summary>
        /// Tests the step in the 2D plane given by ToVec2 against circles around nearby entities.
        /// On a hit it returns true and moves dst to the contact point; with no hit, dst stays at
        /// to.
        /// </summary>
        private bool collide_test(Vector3 from, Vector3 to, out Vector3 dst)
        {
            using var temp = new RecycleListVO<IModelEntity>();
            dst            = to;
            var from2      = from.ToVec2();
            var to2        = to.ToVec2();
            var move2d     = to2 - from2;
            var mag        = move2d.magnitude;
            // A step too short to give a direction counts as no move: dst becomes from and no hit
            // is reported.
            if(mag < 0.00001f)
            {
                dst = from;
                return false;
            }
            move2d         = move2d.normalized;
            var targets    = temp.list;
            // The 0.25 pads the dasher's radius for both the segment query and the circle tests.
            var radius     = _entity.radius + 0.25f;
            SightData.GetEnityOnSegment(from, to, radius, targets, SightWork.Hit);
            if(_potentialTargets != null)
            {
                // These are added on top of the query results, so an entity found in both lists is
                // tested twice.
                targets.AddRange(_potentialTargets);
            }
            bool hitSomen  = false;
            Vector2 nearest = Vector2.zero;
            for(int index = 0; index < targets.Count; index++)
            {
                var entity = targets[index];
                if(entity == _entity)
                {
                    continue;
                }
                if(!is_valid(entity))
                {
                    continue;
                }
                var pos = entity.position.ToVec2();
                var dot = VectorMath.Dot(move2d, (pos - from2).normalized);
                // Entities behind the direction of motion are ignored, so the dasher can move away
                // from something it overlaps.
                if(dot < 0)
                {
                    continue;
                }
                // The entity's circle is grown by the padded dasher radius, which lets the dasher
                // be treated as a point on the segment.
                var r    = entity.radius + radius;
                var hit  = LineMath2F.LineCircleIntersect(from2, to2, pos, r, out var near, out var far);
                if(hit == 0)
                {
                    continue;
                }
                // Picks the intersection on the side of the circle that faces the start point,
                // which is where the dasher would touch it first.
                var contact = VectorMath.Dot((from2 - pos).normalized, (near - pos).normalized) > 0 ? near : far;
                if(!hitSomen || (contact - from2).sqrMagnitude < (nearest - from2).sqrMagnitude)
                {
                    nearest = contact;
                }
                hitSomen = true;
            }
            if(hitSomen)
            {
                // len is the fraction of this step at which contact happens. Example: from (0,0)
                // to (2,0) with contact at (1.5,0) gives 0.75, so dst is from plus three quarters
                // of the 3D step, height included.
                var len = (nearest - from2).magnitude/mag;
                if(VectorMath.Dot((nearest - from2).normalized, (to2 - from2).normalized) < 0)
                {
                    // A contact point behind the start gives a negative fraction, which moves the
                    // entity backward along the step.
                    len *= -1;
                }
                else
                {
                    // A contact point past the end of the step is capped at the step end.
                    len = Math.Min(len, 1);
                }
                var dsp = (to - from) * len;
                dst     = from + dsp;
            }
            return hitSomen;
        }

        /// <summary>
        /// Only entities that are active, visible, colliding, not disposed and not in the
        /// InActivate, Dead or Execute modes can block a dash.
        /// </summary>
        private static bool is_valid(IModelEntity en)
        {
            if(en.isDisposed)
            {
                return false;
            }
            if(!en.active)
            {
                return false;
            }

            if(!en.physicStatus.useCollide || !en.visible)
            {
                return false;
            }

            if(en.mode == ActionMode.InActivate || en.mode == ActionMode.Dead || en.mode == ActionMode.Execute)
            {
                
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restores the cached physics status only when an entity is still set, then drops all
        /// references. isDone and the configured values are left as they are.
        /// </summary>
        public void Exit()
        {
            if(_entity != null)
            {
                _entity.physicStatus  = _cache;
            }
            _cache                = 0;
            _entity               = null;
            _scene                = null;
            _potentialTargets     = null;
        }

    }

    /// <summary>
    /// Enter splits the path into segments at block points. Tick then moves _status through waits
    /// and tweens until it reaches Exit: PreEnter waits before a segment's tween, and Enter waits
    /// after a segment's end animation.
    /// </summary>
    public class TweenJumpRunner : IRunner
    {
        private CompStatus _status;
        public bool Done
        {
            get {return _status == CompStatus.COMPLETE;}
        }

        private IModelEntity   _entity;

        /// <summary>
        /// Reused for every segment. Its pathIndex tells update_tween which waypoint the tween is
        /// on.
        /// </summary>
        private pure.utils.tween.calc.PathInterpolator _interpolator = new pure.utils.tween.calc.PathInterpolator();
        private pure.utils.tween.TweenStruct<Vector3> _tween = null;

        /// <summary>
        /// Time at which the current wait for a begin or end animation is over.
        /// </summary>
        private double _duetime        = -1;

        /// <summary>
        /// Mask of the last applied animation. It is -1 after Enter so that the first animation
        /// always applies.
        /// </summary>
        private int _mode;
        private NavCppPath _data;
        /// <summary>
        /// Segments of the path. Neighbouring segments share the block point that splits them.
        /// </summary>
        private List<PathPoint[]> _pathGroup = new List<PathPoint[]>();
        private PathPoint[] _current;
        private int _groupIndex = 0;
        private PhysicStatus _cache;


        /// <summary>
        /// Instances come from a pool and go back to it in Exit, so a runner must not be used after
        /// Exit.
        /// </summary>
        public static TweenJumpRunner Get()
        {
            return RunnerPool<TweenJumpRunner>.Get();
        }

        public void Pause()
        {
            if(_tween != null)
            {
                _tween.Pause();
            }
        }

        public void Resume()
        {
            if(_tween != null)
            {
                // The tween resumes on the entity's own clock, the same one Enter uses.
                _tween.Resume(_entity.time.time);
            }
        }

        public TweenJumpRunner Set(game.physic.IMovable entity, NavCppPath data)
        {
            // The path is stored only when the entity is an IModelEntity. Otherwise _entity stays
            // null and Enter cannot run.
            _entity = entity as IModelEntity;
            if(_entity != null)
            {
                _data   = data;
            }
            return this;
        }

        public void Enter()
        {
            _groupIndex = 0;
            _mode       = -1;
            set_ai_parameter(_entity, true);
            _cache = _entity.physicStatus;
            // Physics and movement are switched for the jump and put back in Exit.
            _entity.physicStatus = PhysicMode.None;
            _entity.movement     = Movement.Jump;
            prepare_path_groups(_data.paths, _pathGroup);
            process_next(_entity.time.time);
        }

        /// <summary>
        /// update_tween runs every tick after the state step, so a tween started here is sampled in
        /// the same tick.
        /// </summary>
        public void Tick(double now)
        {
            switch(_status)
            {
                case CompStatus.IDLE:
                {
                    // Waiting out the end animation of the finished segment.
                    if(now < _duetime)
                    {
                        break;
                    }
                    process_next(now);
                }
                break;
                case CompStatus.WAIT:
                {
                    // Waiting out the begin animation before this segment's tween starts.
                    if(now < _duetime)
                    {
                        break;
                    }
                     start_tween(now);
                    _status = CompStatus.RUNING;
                }
                break;
            }
            update_tween(now);
        }

        /// <summary>
        /// Takes the next segment and plays its begin animation if it has one. It then either
        /// starts the segment's tween now or waits for begin.duration first.
        /// </summary>
        private void process_next(double now)
        {
            if(_groupIndex >= _pathGroup.Count)
            {
                _status = CompStatus.COMPLETE;
                return;
            }
            _current = _pathGroup[_groupIndex++];
            var first = _current[0];
            var last  = _current[_current.Length - 1];
            if(first.hasPreset)
            {
                set_animation(first.begin);
            }
            // The final segment only gets its begin animation and then ends the run without a
            // tween. Example: points A, B (block), C give segments [A,B] and [B,C], so only A to B
            // is tweened.
            if(_groupIndex == _pathGroup.Count)
            {
                _status = CompStatus.COMPLETE;
                return;
            }
            look_at(_entity, last.ToVec3());
            // A begin animation that moves, or that has no duration, starts the tween without
            // waiting.
            if(first.begin.move || first.begin.duration <= 0)
            {
                _status = CompStatus.RUNING;
                start_tween(now);
                return;
            }
            _duetime = (now + first.begin.duration);
            _status  = CompStatus.WAIT;
        }

        /// <summary>
        /// Plays a linear tween through the segment's points. Its length is the sum of the
        /// durations of the moving points, not counting the last point.
        /// </summary>
        private void start_tween(double now)
        {
            var timing = 0.0f;
            var dst    = new Vector3[_current.Length];
            for(int i = 0; i < _current.Length; i++)
            {
                var unit = _current[i];
                dst[i] = unit.ToVec3();
                if(unit.anim.move && i != _current.Length - 1)
                {
                    // Example: moving points with durations 0.5 and 0.3, followed by a last point,
                    // give a 0.8 tween. If no point moves, the duration is 0.
                    timing += unit.anim.duration;
                }
            }
            _interpolator.pathType = (pure.utils.tween.EasePathType)(_data.type);
            _interpolator.waypoints = dst;
            _tween = new pure.utils.tween.TweenStruct<Vector3>()
                            .SetInterpolator(_interpolator)
                            .SetStartValue(_interpolator.start)
                            .SetEndValue(_interpolator.destiny)
                            .SetDuration(timing)
                            .SetEaseType(pure.utils.tween.EaseType.Linear)
                            .Play(now);
            var front = _current[0];
            if(front.hasAnim)
            {
               set_animation(front.anim);
            }
        }

        /// <summary>
        /// Each tick, moves and turns the entity to the sampled point and plays the animation of
        /// the waypoint the interpolator is on.
        /// </summary>
        private void update_tween(double now)
        {
            if(_tween == null)
            {
                return;
            }
            var cur = _tween.Update(now);
            look_at(_entity, cur);
            _entity.MoveTo(cur);
            var curIndex = _interpolator.pathIndex;
            if(curIndex >= 0 && curIndex < _current.Length)
            {
                var unit = _current[curIndex];
                if(unit.hasAnim)
                {
                    set_animation(unit.anim);
                }
            }
            if(_tween.state == pure.utils.tween.TweenState.STOPPED)
            {
                _tween = null;
                var fin = _current[_current.Length - 1];
                // A non-moving end animation with a positive duration is played and waited out
                // before the next segment. This is also the only place where the destination nav
                // layer is applied.
                if(fin.hasEnd && !fin.end.move && fin.end.duration > 0)
                {
                    set_animation(fin.end);
                    _duetime     = now + fin.end.duration;
                    _entity.navLayer = _data.dstLayer;
                    _status      = CompStatus.IDLE;
                    return;
                }
                process_next(now);
            }
        }

        /// <summary>
        /// Sends mode, phase and the jump trigger only when the mask differs from the last one, so
        /// an animation held over several ticks triggers once.
        /// </summary>
        private void set_animation(PathPoint.Anim anim)
        {
            var en = _entity;
            if(en == null)
            {
                return;
            }
            var need = anim.mask;
            if(need == _mode)
            {
                return;
            }
            new AnimatorSetJob().SetInt(en, AnimatorType.SetMode, anim.set);
            new AnimatorSetJob().SetInt(en, AnimatorType.PhaseMode, anim.phase);
            new AnimatorSetJob().Trigger(en, AnimatorType.TriggerJump);
            _mode = need;
        }

        private static void look_at(IMovable entity, Vector3 p)
        {
            if(entity is IRotatable rotatable)
            {
                rotatable.LookAt(p);
            }
        }

        private static void set_ai_parameter(IMovable entity, bool jumping)
        {
            if(entity is IComplexEntity complex)
            {
                complex.runtimeController.GetParam().SetBool(AIMachineParameter.IS_JUMPING, jumping);
            }
        }

        /// <summary>
        /// A block point closes the current group, including itself, and also opens the next group;
        /// a block point with nothing before it does not split. Example: A, B (block), C, D (block)
        /// give [A,B], [B,C,D] and [D].
        /// </summary>
        private static void prepare_path_groups(IList<PathPoint> src, ICollection<PathPoint[]> to)
        {
            using var por = new RecycleListVO<PathPoint>();
            to.Clear();
            var com = por.list;
            for(int i = 0; i < src.Count; i++)
            {
                var pt = src[i];
                if(pt.block && com.Count >= 1)
                {
                    com.Add(pt);
                    to.Add(com.ToArray());
                    com.Clear();
                    com.Add(pt);
                }
                else
                {
                    com.Add(pt);
                }
            }

            if(com.Count > 0)
            {
                to.Add(com.ToArray());
            }
        }

        /// <summary>
        /// Requires Enter to have run, because it uses _entity and _cache. Once released to the
        /// pool, the instance may be handed out again.
        /// </summary>
        public void Exit()
        {
            _tween                = null;
            set_ai_parameter(_entity, false);
            _pathGroup.Clear();
            _entity.physicStatus  = _cache;
            _entity.movement      = Movement.Run;
            _current              = null;
            _entity               = null;
            _status               = CompStatus.COMPLETE;
            RunnerPool<TweenJumpRunner>.Release(this);
        }
    }
}
