/*
 * Drives an entity's reaction to a hit as a fixed chain of sub-tasks: an entry step that sets
 * animator modes, a ballistic flight, a horizontal slide, a random hold, a recovery and a final
 * death check. Start saves the entity's physics status, turns gravity off and enters the chain.
 * Tick advances the chain each frame until it reports nothing left, and Stop restores the saved
 * status. Block lets a later hit of the same type merge into a running flight and re-enters the
 * chain with that hit. The sub-tasks share the handler's phase, position, source flags and pending
 * collision buff through the context passed to them.
 */
using game.ai.firefx;
using game.lua;
using game.mono.data;
using game.physic;
using pure.physic;
using pure.utils.animation;
using pure.utils.task;
using System;
using UnityEngine;

namespace game.ai.entity.handler.dnf
{
    /// <summary>
    /// 受击处理
    /// </summary>
    public class HitHandler_Dnf : IHitHandler
    {
        /// <summary>
        /// Scales each animation length read from the hit timing, so every motion or wait ends at
        /// 95% of its clip; e.g. an end time of 0.5 gives a 0.475 s slide.
        /// </summary>
        private const float ANIM_FADE = 0.95f;

        /// <summary>
        /// Shared by all handlers and incremented once per construction, giving each handler a
        /// sequential id that ToString prints.
        /// </summary>
        private static int count;

        /// <summary>
        /// Once true it stays true, since the code only ever sets it; it makes the hold and
        /// recovery steps skip their work and makes the final step set the dead flag.
        /// </summary>
        public bool deadly { get; private set; }

        public bool done { get { return _phase == hit_phase.Done; } }

        /// <summary>
        /// A handler can be interrupted only if its hit allows it and it is not starting or flying:
        /// Idle, End, Back and Done qualify. This relies on the numeric order of hit_phase.
        /// </summary>
        public bool breakable
        {
            get
            {
                if (!_info.breakable) return false;
                return _phase == hit_phase.Idle || _phase > hit_phase.Fly;
            }
        }

        /// <summary>
        /// Set when a flight starts with upward velocity and cleared when the flight step finishes.
        /// </summary>
        public bool onAir { get; private set; }

        private HitInfo _info;

        private IModelEntity _self;

        private hit_phase _phase;

        /// <summary>
        /// Clip timings copied from the entity's physics data at Start; the begin, mid, end and
        /// back lengths set the sub-tasks' animation deadlines.
        /// </summary>
        private HitAnimationTime _hitTime;

        /// <summary>
        /// Set by move_to when the movement ray is blocked, and consumed by trigger_collide_buff.
        /// </summary>
        private bool _collide;

        /// <summary>
        /// Buff to apply on a collision; -1 means none, and it goes back to -1 after being applied.
        /// </summary>
        private int _collideBuff;

        /// <summary>
        /// Hit source flags; Block ORs in the flags of merged hits, so a later Fly hit upgrades a
        /// plain Move launch.
        /// </summary>
        private HitSource _source;

        /// <summary>
        /// Each sub-task instance is created once and reused, so fields such as the flight deadline
        /// persist when the chain is re-entered.
        /// </summary>
        private readonly TaskSequence<context> _tasks;

        /// <summary>
        /// Physics status saved at Start and restored by Stop.
        /// </summary>
        private PhysicMode _mode;

        private Vector3 _position;

        /// <summary>
        /// Origin of the obstacle ray in move_to; reset to the current position whenever a flight
        /// starts.
        /// </summary>
        private Vector3 _startPos;

        private readonly int _uuid;

        public override string ToString()
        {
            return string.Format("(dnf[{0}], air: {1})", _uuid, onAir);
        }

        public HitHandler_Dnf(HitInfo info)
        {
            _uuid = count++;
            //
            _info = info;
            _source = info.source;
            _collideBuff = info.collideBuffId;
            deadly = info.deadly;
            // ---
            _tasks = new TaskSequence<context>();
            //
            _tasks.Add(new dnf_enter());
            _tasks.Add(new dnf_fly());
            _tasks.Add(new dnf_end());
            _tasks.Add(new dnf_delayback());
            _tasks.Add(new dnf_back());
            _tasks.Add(new dnf_dead());
        }

        /// <summary>
        /// Moves toward dst but stops at the first obstacle on the ray from the launch point,
        /// keeping the requested height; a block on a layer above zero flags a collision for the
        /// collide buff.
        /// </summary>
        private void move_to(Vector3 dst)
        {
            var origin = dst;
            if (collide(_startPos, ref dst, out var ly) && ly > 0)
            {
                _collide = true;
            }
            // The block point may sit at another height; restoring the requested y keeps the
            // ballistic arc while only x and z are clamped.
            dst.y = origin.y;
            _self.MoveTo(dst);
            _position = dst;
        }

        /// <summary>
        /// Pads the entity radius by 0.3 for the ray; without a nav scene, dst is untouched, ly is
        /// 0 and no collision is reported.
        /// </summary>
        private bool collide(Vector3 src, ref Vector3 dst, out int ly)
        {
            var scene = _self.navScene;
            if (scene != null)
            {
                var result = scene.Rayblock(src, dst, _self.radius + 0.3f, out var block, out ly);
                // In dynamic scenes the block point is mapped through worldToLocal before use.
                dst = scene.dynamic ? scene.worldToLocal.MultiplyPoint(block) : block;
                return result;
            }
            ly = 0;
            return false;
        }

        private void mark_dead()
        {
            _self.mode = ActionMode.Dead;
        }

        /// <summary>
        /// Returns true when this handler absorbs the new hit and false when it does not; a hit of
        /// another type is never absorbed.
        /// </summary>
        public bool Block(HitInfo info)
        {
            if (info.infoType != _info.infoType) return false;
            // A handler that is already lethal absorbs any further same-type hit without change.
            if (deadly) return true;

            deadly = deadly || info.deadly;
            if (deadly) mark_dead();
            // A hit with neither Move nor Fly carries no motion, so it is absorbed after its
            // lethal flag has been merged.
            if ((info.source & (HitSource.Move | HitSource.Fly)) == 0)
            {
                return true;
            }
            // Hits with motion merge only mid-flight; in any other phase they are refused.
            if (_phase != hit_phase.Fly)
            {
                return false;
            }
            _source |= info.source;
            // Runs before _info and _collideBuff are replaced, so a pending collision buff is
            // applied with the previous hit's attacker and buff id.
            trigger_collide_buff();
            _collideBuff = info.collideBuffId;
            _info = info;

            var ctx = new context
            {
                handler = this,
                now = _self.time.time,
                info = info,
            };
            // Re-entering restarts the reaction with the merged source flags; the fly step keeps
            // the later of the old and new deadlines.
            _tasks.Enter(ref ctx);

            return true;
        }

        public IHitHandler SetSelf(IModelEntity value)
        {
            this._self = value;
            return this;
        }

        /// <summary>
        /// The previous handler is ignored; no state is taken over from it.
        /// </summary>
        public IHitHandler SetPrev(IHitHandler prev)
        {
            return this;
        }

        public IHitHandler Start()
        {
            // Only an Idle handler starts, so repeated calls do nothing.
            if (_phase != hit_phase.Idle) return this;

            if (deadly) mark_dead();
            _position = _self.position;
            _startPos = _position;
            var physTime = _self.physic;
            _hitTime = physTime.hitTime;
            // Saved before gravity is turned off, so Stop can put the original status back.
            _mode = (PhysicMode)_self.physicStatus;

            var physStatus = _self.physicStatus;
            physStatus.useGravity = false;
            _self.physicStatus = physStatus;
            // The Start phase makes the entry step pick a random set mode and the fly step play
            // the opening clip.
            _phase = hit_phase.Start;
            var ctx = new context
            {
                now = _self.time.time,
                handler = this,
                info = _info,
            };
            _tasks.Enter(ref ctx);
            return this;
        }

        /// <summary>
        /// Selects a clip through the phase mode, then fires the punch trigger; the values used
        /// here are 0 first hit, 1 repeat hit, 2 end slide, 3 airborne keep and 4 delayed hold.
        /// </summary>
        void play_anim(int phase)
        {
            new AnimatorSetJob().SetInt(_self, AnimatorType.PhaseMode, phase);
            new AnimatorSetJob().Trigger(_self, AnimatorType.TriggerPunch);
        }

        /// <summary>
        /// Applies the collision buff only after a blocked move, with a buff id set and both
        /// entities present, and only then clears the flag and id; a buff that kills the target
        /// makes the hit lethal.
        /// </summary>
        void trigger_collide_buff()
        {
            if (!_collide) return;
            if (_collideBuff == -1) return;
            var attacker = _info.attacker;
            if (attacker == null) return;
            var target = _self;
            if (target == null) return;
            if (BridgeSkillUtils.ExcuteBuff(attacker.id, target.id, _collideBuff, BuffExecuteReason.CollideHit).isTargetDead)
            {
                deadly = true;
                mark_dead();
            }
            _collide = false;
            _collideBuff = -1;
        }

        /// <summary>
        /// A fresh context is built each frame with the current hit; once the chain has nothing
        /// left, the handler stays Done and later ticks return at once.
        /// </summary>
        public void Tick(double now)
        {
            if (_phase == hit_phase.Done) return;

            var ctx = new context
            {
                now = now,
                handler = this,
                info = _info,
            };
            if (!_tasks.MoveNext(ref ctx))
            {
                _phase = hit_phase.Done;
            }
        }

        /// <summary>
        /// Clears the entity first, so a second call returns before touching physics.
        /// </summary>
        public void Stop()
        {
            var obj = _self;
            _self = null;
            if (obj == null) return;

            obj.physicStatus = (PhysicStatus)_mode;
        }



        /// <summary>
        /// The numeric order matters, because breakable compares phases with Fly.
        /// </summary>
        enum hit_phase
        {
            Idle = 0,
            Start = 1,
            Fly = 2,
            End = 3,
            Back = 4,
            Done = 5,
        }

        /// <summary>
        /// Per-call data handed to every sub-task: the owning handler, the current time and the hit
        /// in effect.
        /// </summary>
        struct context
        {
            internal HitHandler_Dnf handler;
            internal double now;
            internal HitInfo info;
        }

        /// <summary>
        /// Sets animator modes and finishes at once. SetMode is randomised only on the first entry,
        /// while AwayMode and DirMode are refreshed on every entry, so a merged Fly hit switches to
        /// the away mode.
        /// </summary>
        class dnf_enter : ISubTask<context>
        {
            public void Enter(ref context ctx)
            {
                var handler = ctx.handler;
                var self = handler._self;
                var info = ctx.info;

                if (handler._phase == hit_phase.Idle || handler._phase == hit_phase.Start)
                {
                    handler._phase = hit_phase.Start;
                    new AnimatorSetJob().SetInt(self, AnimatorType.SetMode, UnityEngine.Random.value < .5f ? 0 : 1);
                }

                new AnimatorSetJob().SetInt(self, AnimatorType.AwayMode, (handler._source & HitSource.Fly) == 0 ? 0 : 1);
                new AnimatorSetJob().SetInt(self, AnimatorType.DirMode, info.GetDirMode());
            }

            public bool MoveNext(ref context ctx)
            {
                return false;
            }
        }

        /// <summary>
        /// Moves the entity along a parabola from its launch point until it lands or its deadline
        /// passes, and for Fly hits swaps to the airborne keep clip once the opening clip's time is
        /// up.
        /// </summary>
        class dnf_fly : ISubTask<context>
        {
            private double _time;
            private Vector3 _position;
            private bool _done;
            private double _animDue;
            private bool _swithToKeep;
            private Vector3 _v0;
            private float _duration;
            /// <summary>
            /// Time of the last hit that changed the animation; used to throttle clip restarts.
            /// </summary>
            private double _prevHit;
            private bool _flying;
            /// <summary>
            /// Absolute end time of the flight; it is kept across re-entries.
            /// </summary>
            private double _due;
            private Vector3 _gravity;
            public void Enter(ref context ctx)
            {
                var handler = ctx.handler;
                var info = ctx.info;
                _done = false;
                var power = info.power;
                // power.gravity is a signed acceleration along y; the default of -50 pulls down.
                _gravity = Vector3.up * power.gravity;
                // Hits without motion skip the flight entirely.
                if ((handler._source & (HitSource.Move | HitSource.Fly)) == 0)
                {
                    _done = true;
                    return;
                }
                // Called before the phase becomes Fly, so a first hit still sees Start and plays
                // the opening clip, while a merged hit plays the repeat clip.
                start_anim(ref ctx);
                handler._phase = hit_phase.Fly;
                var v0 = info.velocity;
                if (v0.y > 0)
                {
                    handler.onAir = true;
                }

                var now = ctx.now;
                _position = handler._position;
                handler._startPos = handler._position;
                _time = ctx.now;
                // The deadline only grows: a first hit at 0 with duration 10 gives 10, and a
                // merged hit at 3 with duration 2 keeps 10, so _duration is 7.
                _due = Math.Max(power.duration + now, _due);
                _duration = (float)(_due - _time);
                _v0 = v0;
                _flying = true;
            }

            private void start_anim(ref context ctx)
            {
                var now = ctx.now;
                var info = ctx.info;
                // Hits closer together than ignoreAnimInterval leave the running clip and its
                // deadline unchanged.
                if (now - _prevHit < info.ignoreAnimInterval) return;
                _prevHit = now;
                var handler = ctx.handler;
                if (handler._phase == hit_phase.Start)
                {
                    _animDue = ctx.now + handler._hitTime.begin * ANIM_FADE;
                    handler.play_anim(0);
                }
                else
                {
                    _animDue = ctx.now + handler._hitTime.mid * ANIM_FADE;
                    handler.play_anim(1);
                }
                // Only Fly hits switch to the airborne keep clip when the opening clip's time is
                // up.
                _swithToKeep =
                    (handler._source & HitSource.Fly) != 0;
            }

            /// <summary>
            /// Ground height under the entity's current position, or 0 without a nav scene.
            /// </summary>
            static float get_height(IMovable en)
            {
                var scene = en.navScene;
                if (scene != null)
                {
                    return scene.GetSurface(en.position).y;
                }
                return 0;
            }

            public bool MoveNext(ref context ctx)
            {
                if (!_done)
                {
                    var self = ctx.handler;
                    var now = ctx.now;
                    var elapsed = (float)(ctx.now - _time);
                    const float f0 = 0.5f;
                    // p = p0 + v0*t + g*t*t/2; e.g. v0.y 10, gravity -50 and t 0.2 give a rise of
                    // 2 - 1 = 1.
                    var position = (_v0 * (elapsed)) + (_gravity * (elapsed * elapsed * f0)) + _position;
                    var height = get_height(self._self);
                    if (position.y < height)
                    {
                        // Touching the ground within the first 0.1 s only clamps the height, so a
                        // launch from the ground does not end before it lifts off.
                        if (elapsed > 0.1f) //第一帧
                        {
                            set_done();
                        }
                        position.y = height;
                    }

                    self.move_to(position);

                    if (elapsed > _duration)
                    {
                        set_done();
                    }

                    // Plays the keep clip once, when the opening clip's scaled time is up.
                    if (_swithToKeep && now >= _animDue)
                    {
                        if (!_flying)
                        {
                            set_done();
                        }
                        else
                        {
                            self.play_anim(3);
                            _swithToKeep = false;
                        }
                    }
                    if (_done)
                    {
                        self.onAir = false;
                    }
                }
                return !_done;
            }

            private void set_done()
            {
                _done = true;
            }
        }

        /// <summary>
        /// For Fly hits, slides the entity horizontally at the hit's velocity with y removed,
        /// linearly over the scaled end clip; other hits skip it. E.g. velocity (4,3,0) and an end
        /// time of 0.5 move it 1.9 along x in 0.475 s.
        /// </summary>
        class dnf_end : ISubTask<context>
        {
            private Vector3 _position;
            private Vector3 _distance;
            private double _start;
            private bool _done;
            private float _duration;
            public void Enter(ref context ctx)
            {
                var handler = ctx.handler;
                handler._phase = hit_phase.End;
                if ((handler._source & HitSource.Fly) == 0)
                {
                    _done = true;
                    return;
                }

                _start = ctx.now;
                _duration = handler._hitTime.end * ANIM_FADE;
                // Guards the division by _duration in MoveNext; a clip this short skips the slide.
                if (_duration < 0.01f)
                {
                    _done = true;
                    return;
                }

                var velocity = ctx.info.velocity;
                velocity.y = 0;
                _distance = velocity * _duration;
                _position = handler._self.position;

                handler.play_anim(2);
            }

            public bool MoveNext(ref context ctx)
            {
                if (!_done)
                {
                    var elapsed = (float)(ctx.now - _start);
                    var progress = elapsed / _duration;
                    // Clamping to 1 lands exactly on the target on the last frame.
                    if (progress > 1)
                    {
                        progress = 1;
                        _done = true;
                    }
                    var position = _position + _distance * progress;
                    ctx.handler.move_to(position);
                }
                return !_done;
            }
        }

        /// <summary>
        /// Recovery always sets Back. For a surviving Fly hit it first applies any pending
        /// collision buff; if the target is still alive, it triggers the back-free clip and waits
        /// for its scaled length. With _due at 0 the step finishes at once.
        /// </summary>
        class dnf_back : ISubTask<context>
        {
            private double _due;
            public void Enter(ref context ctx)
            {
                _due = 0;
                var handler = ctx.handler;
                handler._phase = hit_phase.Back;
                if ((handler._source & HitSource.Fly) == 0) return;
                if (handler.deadly) return;

                handler.trigger_collide_buff();

                if (handler.deadly) return;

                _due = ctx.now + handler._hitTime.back * ANIM_FADE;
                new AnimatorSetJob().Trigger(ctx.handler._self, AnimatorType.TriggerBackfree);
            }

            public bool MoveNext(ref context ctx)
            {
                return ctx.now < _due;
            }
        }

        /// <summary>
        /// Final step: marks the reaction Done and, for a lethal hit, sets the animator's dead
        /// flag.
        /// </summary>
        class dnf_dead : ISubTask<context>
        {
            public void Enter(ref context ctx)
            {
                var handler = ctx.handler;
                handler._phase = hit_phase.Done;
                if (!handler.deadly) return;
                new AnimatorSetJob().SetBool(handler._self, AnimatorType.IsDead, true);
            }

            public bool MoveNext(ref context ctx)
            {
                return false;
            }
        }

        /// <summary>
        /// Random hold before recovery for a surviving Fly hit. The delay is drawn uniformly
        /// between delayBack.x and delayBack.y, and the hold clip plays only if the delay is
        /// positive; otherwise _due stays 0 and the step ends at once.
        /// </summary>
        class dnf_delayback : ISubTask<context>
        {
            private double _due;
            public void Enter(ref context ctx)
            {
                var handler = ctx.handler;
                _due = 0;
                if ((handler._source & HitSource.Fly) == 0) return;
                if (handler.deadly) return;

                var range = ctx.info.power.delayBack;
                var delay_time = Mathf.Lerp(range.x, range.y, UnityEngine.Random.value);
                var now = ctx.now;
                _due = now + delay_time;
                handler._phase = hit_phase.Back;
                if (now < _due)
                {
                    handler.play_anim(4);
                }
            }

            public bool MoveNext(ref context ctx)
            {
                return ctx.now < _due;
            }
        }
    }
}
