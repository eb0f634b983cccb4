/*
 * Collects the data of one hit through chained setters, and GetHandler turns it into the handler
 * type chosen by infoType. For push and pull, the self and attacker must be set first, because the
 * move path is computed from their positions; a Dnf push stores only length and buff. Stun values,
 * source flags and the deadly flag accumulate across calls instead of being overwritten.
 */
using System;
using game.ai.entity.handler;
using game.ai.entity.handler.dnf;
using game.ai.entity.handler.punch;
using game.physic;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.entity
{
    public class HitInfo
    {
        #region properties

        public Vector3 velocity;

        public PunchPower power;

        public float ignoreAnimInterval;

        private IModelEntity _self;

        private const int MAX_ANGLE = 2;

        public HitSource source { get; private set; }
        public bool deadly { get; private set; }

        /// <summary>
        /// A hit that moves less than 1 unit counts as breakable.
        /// </summary>
        public bool breakable => distance < 1f;

        public IModelEntity attacker { get; private set; }

        public float distance { get; private set; }

        public bool collideWall { get; private set; }

        public int colliderLayerOffset { get; private set; }

        /// <summary>
        /// -1 means no buff yet. set_moveinfo keeps the first non -1 buff it receives, while a Dnf
        /// push overwrites it.
        /// </summary>
        public int collideBuffId { get; private set; } = -1;

        public float stun { get; private set; }

        public float stunFly { get; private set; }

        public float stunSpeed { get; private set; } = 1f;

        public float moveDuration { get; private set; }

        public Vector3 moveBegin { get; private set; }

        public Vector3 moveEnd { get; private set; }

        public pure.utils.tween.EaseType moveEase { get; private set; }


        public HitInfoType infoType { get; private set; }

        #endregion

        #region setup API

        public HitInfo SetAttacker(IModelEntity value)
        {
            attacker = value;
            return this;
        }

        public HitInfo SetSelf(IModelEntity value)
        {
            _self = value;
            return this;
        }

        public HitInfo SetPush(float length, int buff)
        {
            // Dnf hits record only distance and buff, with no path or wall check.
            if (infoType == HitInfoType.Dnf)
            {
                distance = length;
                collideBuffId = buff;
                return this;
            }

            set_moveinfo(length, buff, true);
            return this;
        }

        public HitInfo SetPull(float length, int buff)
        {
            set_moveinfo(length, buff, false);
            return this;
        }

        public HitInfo SetInfoType(HitInfoType value)
        {
            infoType = value;
            return this;
        }

        public IHitHandler GetHandler()
        {
            switch (infoType)
            {
                case HitInfoType.Punch:
                    return new HitHandler_Punch(this);
                case HitInfoType.Hit:
                    return new HitHandler_Baisc(this);
                case HitInfoType.Dnf:
                    return new HitHandler_Dnf(this);
            }

            throw new Exception($"{infoType} is not right hit type");
        }

        /// <summary>
        /// Push moves self away from the attacker by length; pull moves it toward the attacker by
        /// length. For example, with self at (0,0,0), attacker at (-2,0,0) and length 3, push ends
        /// at (3,0,0) and pull ends at (-3,0,0). The end is clipped by the nav scene's ray block
        /// test, and both points are converted to scene-local space when the scene is dynamic.
        /// </summary>
        private void set_moveinfo(float length, int buff, bool push)
        {
            collideBuffId = collideBuffId == -1 ? buff : collideBuffId;
            
            distance = length;
            var beg = _self.position;

            var axis = beg - attacker.position;
            Vector3 end;
            if (push)
                end = (axis).normalized * distance; //switchside
            else
                end = (-axis).normalized * distance;
            end += _self.position;
            var scene = _self.navScene;
            if (scene != null)
            {
                collideWall = scene.Rayblock(beg, end, _self.radius, out var point, out var offset);
                colliderLayerOffset = offset;
                end = point;
                if (scene.@dynamic==true)
                {
                    beg = scene.worldToLocal.MultiplyPoint(beg);
                    end = scene.worldToLocal.MultiplyPoint(end);
                }
            }

            moveBegin = beg;
            moveEnd = end;
        }
        #endregion
        public HitInfo SetStun(float stunValue, float flyStunValue)
        {
            // Keeps the larger of the old and new value for each stun.
            stun = Math.Max(stunValue, stun);
            stunFly = Math.Max(flyStunValue, stunFly);
            return this;
        }

        public HitInfo SetStunSpeed(float value)
        {
            // Clamped to 0.1..1; for example, 3 becomes 1 and 0.05 becomes 0.1.
            stunSpeed = Math.Min(1, Math.Max(value, 0.1f));
            return this;
        }

        public HitInfo SetSource(HitSource value)
        {
            // Source flags are OR-ed, so earlier sources stay set.
            source |= value;
            return this;
        }

        public HitInfo SetTween(float duration, pure.utils.tween.EaseType easeType)
        {
            moveDuration = duration;
            moveEase = easeType;
            return this;
        }

        public HitInfo SetDead(bool value)
        {
            // Once deadly, a later SetDead(false) does not clear it.
            deadly = value || deadly;
            return this;
        }

        /// <summary>
        /// Vector3.Angle gives 0..180 between self's facing and the attacker-to-self direction,
        /// scaled to 0..1 and rounded. An attacker behind gives 0 (for example, 30 degrees scales
        /// to 0.17 and rounds to 0), and one in front near 180 degrees gives 1. Without an
        /// attacker, the value comes from the entity's random seed.
        /// </summary>
        public int GetDirMode()
        {
            if (attacker != null)
            {
                var axis = _self.position - attacker.position;
                var dir = pure.utils.mathTools.VectorMath.Rotate(Vector3.forward, _self.orientation);

                var angle = Vector3.Angle(axis, dir);
                if (angle < 0)
                    angle += 360;

                return Mathf.RoundToInt(angle / 360 * MAX_ANGLE);
            }

            return _self.randomSeed.Next(0, MAX_ANGLE);
        }
    }
}
