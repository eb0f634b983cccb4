/*
 * Combines the effects of an entity's attachments. On each Update it runs every attachment that
 * implements a modifier interface against running totals, stores the results, and forwards each
 * result to the bridge or a shader job only when it changed. It also keeps one SourceBuff per
 * control mode and a use count per animator parameter, so that a parameter is set when first added
 * and reset when its last user goes away. The _root lock guards the SourceBuff table and the
 * parameter list; Set(entity) must be called before Update or the animator methods, which use the
 * entity.
 */
using System;
using System.Collections.Generic;
using game.mono.data;
using pure.stateMachine;
using pure.utils.animation;
using game.lua;
using pure.utils.material;
using UnityEngine;

namespace game.ai.entity
{
    public class BuffCollection:IDisposable
    {
        public bool isPortait;

        /// <summary>
        /// Detaches every IAuxBuff attachment from the entity.
        /// </summary>
        public static void Remove(IModelEntity entity)
        {
            if (entity == null)
            {
                return;
            }

            entity.DetachAll<IAuxBuff>();
        }

        public static void Remove(IModelEntity entity, long buffId)
        {
            if (entity == null)
            {
                return;
            }

            // Walks backwards so that Detach(i) does not shift entries that have not been visited
            // yet; every match with the buff id is removed.
            for (var i = entity.countAttaches; --i >= 0;)
            {
                var b = entity.GetAttachAt(i) as IAuxBuff;
                if (b != null && b.buffId == buffId)
                {
                    entity.Detach(i);
                }
            }
        }

        public float speedMultiple
        {
            get; private set;
        }

        public BuffControlMode mode
        {
            get;
            private set;
        }

        public float maxSight { get; private set; }

        public int lockSlots { get; private set; }

        public Relation relation { get; private set; }

        public long relationChangeFrame { get; private set; }

        public double skipHitDuetime { get; set; }

        private readonly Dictionary<BuffControlMode, SourceBuff> _hash = new Dictionary<BuffControlMode, SourceBuff>();

        /// <summary>
        /// Rebuilds the mode table from list, keeping only entries whose source evaluates to true.
        /// Dictionary.Add throws if two kept entries share a mode.
        /// </summary>
        public void Set(SourceBuff[] list)
        {
            lock (_root)
            {
                if (list == null || list.Length == 0)
                {
                    if(_hash!=null)
                        _hash.Clear();
                    return;
                }

                _hash.Clear();
                for (var i = 0; i < list.Length; i++)
                {
                    if (list[i].source)
                    {
                        _hash.Add(list[i].mode, list[i]);
                    }
                }
            }
        }

        public bool TryGet(BuffControlMode m, out SourceBuff buff)
        {
            lock (_root)
            {
                buff = null;
                return _hash != null && _hash.TryGetValue(m, out buff);
            }
        }

        /// <summary>
        /// Binds the entity and resets the speed multiplier to 1; returns this so calls can be
        /// chained.
        /// </summary>
        public BuffCollection Set(IModelEntity entity)
        {
            _entity = entity;
            speedMultiple = 1;
            return this;
        }

        /// <summary>
        /// Does nothing for portrait instances, which keep their previous results.
        /// </summary>
        internal void Update()
        {
            if (isPortait)
            {
                return;
            }
            // Starting values before modifiers: Normal modes, no relation, speed 1, sight 100000
            // and white colors.
            var m = BuffControlMode.Normal;
            var mi = BuffControlMode.Normal;
            var r = (Relation) 0;
            var sm = 1f;
            var maxSight = 100000f;
            var lockSlot = 0;
            var bc = Color.white;
            var ci = 0;
            var forceColorOn = false;
            var fc = Color.white;
            for (var i = 0; i < _entity.countAttaches; i++)
            {
                var att = _entity.GetAttachAt(i);
                if (att is IControlModeModifier)
                {
                    (att as IControlModeModifier).Modify(_entity, ref m, ref mi);
                }

                if (att is IRelationModifier)
                {
                    (att as IRelationModifier).Modify(_entity, ref r);
                }

                if (att is ISpeedModifier)
                {
                    (att as ISpeedModifier).Modify(_entity, ref sm);
                }

                if (att is IColorModifier)
                {
                    (att as IColorModifier).Modify(_entity, ref bc, ref ci);
                }

                if (att is IForceColorModifier)
                {
                    (att as IForceColorModifier).Modify(_entity, ref fc, ref forceColorOn);
                }
                if (att is ISightModifer)
                {
                    (att as ISightModifer).Modify(_entity, ref maxSight);
                }
                if (att is ISlotLockModifier)
                {
                    (att as ISlotLockModifier).Modify(_entity, ref lockSlot);
                }
            }

            speedMultiple = sm;
            // Bits in mi are cleared from m; for example, m = A|B with mi = B leaves A.
            m = m & ~mi;
            if (mode != m)
            {
                BridgeCallBuff.SetMode(_entity.id, m);
            }
            mode = m;

            if (Math.Abs(this.maxSight - maxSight) > 0.01f)
            {
                // Sends the sight mask flag, which is on when the sight is under 1000, only when
                // the sight moved by more than 0.01.
                BridgeCallBuff.SetSightMask(_entity.id, maxSight < 1000);
            }
            this.maxSight = maxSight;
            if (lockSlots != lockSlot)
            {
                BridgeCallBuff.SetSlotLock(_entity.id, lockSlot);
            }
            lockSlots = lockSlot;
            
            // Records the entity frame at which the relation last changed.
            if (r != relation)
            {
                relationChangeFrame = _entity.time.frame;
                relation = r;
            }
            // The buff color is pushed only when the count reported by color modifiers changes; a
            // new color with the same count is not sent.
            if (_countColor != ci)
            {
                _countColor = ci;
                new SetShaderPropertyColorJob().Call(_entity, ShaderProperty.BuffColor, bc);
            }

            // Toggling force color sets its color and keyword and moves the render queue to 3000
            // when on and 2000 when off.
            if (_forceColor != forceColorOn)
            {
                new SetShaderPropertyColorJob().Call(_entity, ShaderProperty.ForceColor, fc);
                new SetShaderKeywordEnabledJob().Call(_entity, ShaderProperty.KForceColorOn, forceColorOn);
                new SetShaderPropertyFloatJob().Call(_entity, ShaderProperty.RenderQueue, forceColorOn ? 3000 : 2000);
                _forceColor = forceColorOn;
            }
       }

        /// <summary>
        /// Animator parameter identified by type and name hash, with the number of current users.
        /// </summary>
        private struct AnimEntry
        {
            internal AnimatorControllerParameterType type;
            internal int name;
            internal int usage;
        }

        private readonly List<AnimEntry> _anims = new List<AnimEntry>();

        private IModelEntity _entity;
        private int _countColor;
        private bool _forceColor;

        /// <summary>
        /// A repeat Add only raises the count, so the value from the first Add stays in place and
        /// val is ignored. Only a new entry sets the animator parameter.
        /// </summary>
        public void Add(AnimatorControllerParameterType type, int name, float val)
        {
            lock (_root)
            {
                for (var i = 0; i < _anims.Count; i++)
                {
                    var anim = _anims[i];
                    if (anim.type == type && anim.name == name)
                    {
                        anim.usage++;
                        _anims[i] = anim;
                        return;
                    }
                }
                var row = new AnimEntry
                    {
                        type = type,
                        name = name,
                        usage = 1
                    };
                _anims.Add(row);
                new AnimatorSetJob().Call(_entity, name, type, val);
                
            }
        }

        /// <summary>
        /// Lowers the count and does nothing for an unknown parameter. When the count reaches zero
        /// the entry is removed; a Trigger then sets the Block int to 0, and any other type sets
        /// its own parameter to 0.
        /// </summary>
        public void Remove(AnimatorControllerParameterType type, int name)
        {
            lock (_root)
            {
                for (var i = 0; i < _anims.Count; i++)
                {
                    var anim = _anims[i];
                    if (anim.type == type && anim.name == name)
                    {
                        anim.usage--;

                        if (anim.usage > 0)
                        {
                            _anims[i] = anim;
                            return;
                        }

                        _anims.RemoveAt(i);

                        if (type == AnimatorControllerParameterType.Trigger)
                        {
                            new AnimatorSetJob().SetInt(_entity, AnimatorType.Block, 0);
                            return;
                        }

                        new AnimatorSetJob().Call(_entity, name, type, 0);
                        return;
                    }
                }
            }
        }

        private readonly object _root = new object();

        private bool _disposed;

        /// <summary>
        /// Sets the disposed flag only once under the lock; Dispose and the finalizer both go
        /// through here.
        /// </summary>
        private void do_dispose()
        {
            lock (_root)
            {
                if (_disposed)
                {
                    return;
                }

				_disposed = true;
            }
        }

        ~BuffCollection()
        {
            do_dispose();
        }

        public void Dispose()
        {
            do_dispose();
            GC.SuppressFinalize(this);
        }
    }
}
