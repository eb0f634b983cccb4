/*
 * Drives one hit reaction on an entity. SetSelf must come before Start, because Start reads the
 * entity's physicStatus, saves it and calls play. Tick then moves the entity along the hit path
 * until the reaction time is over. Stop puts the saved status back and detaches the entity. Block
 * lets a later hit of the same infoType merge into this handler and restart the reaction.
 */
using System;
using game.mono.data;
using pure.physic;
using pure.utils.animation;
using pure.utils.tween;
using UnityEngine;

namespace game.ai.entity.handler
{
    public class HitHandler_Baisc : IHitHandler
    {
        protected HitInfo _info;
        protected IModelEntity _self;
        private PhysicStatus _status;
        private double _start;
        private double _end;
        private TweenEasingCallback _ease;

        public bool deadly { get; private set; }
        public bool done { get; private set; }
        public bool breakable => _info.breakable;
        public bool onAir { get; protected set; }

        public HitHandler_Baisc(HitInfo info)
        {
            _info = info;
            deadly = info.deadly;
        }

        public IHitHandler SetSelf(IModelEntity self)
        {
            _self = self;
            return this;
        }

        public IHitHandler SetPrev(IHitHandler prev)
        {
            return this;
        }

        /// <summary>
        /// Returns false for a different infoType without changing anything; once deadly is set, it
        /// stays set across merged hits.
        /// </summary>
        public bool Block(HitInfo info)
        {
            if (info.infoType != _info.infoType) return false;
            deadly = deadly || info.deadly;
            _info = info;
            play(_self.time.time);
            return true;
        }

        public IHitHandler Start()
        {
            _status = _self.physicStatus;
            play(_self.time.time);
            return this;
        }

        private void play(double now)
        {
            if (deadly) _self.mode = ActionMode.Dead;
            _ease = TweenEasingFunctions.GetFunction(_info.moveEase);
            _start = now;
            // The reaction lasts as long as the movement or the scaled stun, whichever is longer:
            // moveDuration 0.3, stun time 1.2 and stunSpeed 2 give max(0.3, 0.6), so _end is now +
            // 0.6.
            _end = now + Math.Max(_info.moveDuration, GetStunTime() / _info.stunSpeed);
            done = false;
            new AnimatorSetJob().Trigger(_self, AnimatorType.TriggerHit);
        }

        protected virtual float GetStunTime()
        {
            var t = _self.physic.hitTime;
            return (t.begin + t.mid + t.end) * _info.stun;
        }

        public void Tick(double now)
        {
            if (done || _self == null) return;
            if ((_info.source & HitSource.Move) != 0)
            {
                // Progress runs from 0 to 1: start 10, now 10.15 and duration 0.3 give 0.5; a
                // duration of zero or less jumps straight to moveEnd.
                var t = _info.moveDuration > 0 ? Mathf.Clamp01((float) ((now - _start) / _info.moveDuration)) : 1;
                _self.MoveTo(Vector3.Lerp(_info.moveBegin, _info.moveEnd, _ease(t)));
            }
            if (now >= _end) done = true;
        }

        public void Stop()
        {
            // _self is cleared before the status is restored, so any later Tick returns early.
            var obj = _self;
            _self = null;
            done = true;
            if (obj == null) return;
            obj.physicStatus = _status;
        }
    }
}
