/*
 * Holds an entity's physical setup, which is rebuilt whenever its model changes. ChangeModel
 * measures radius and height from the collider and copies speed, weight, collide level, hit timing
 * and per-mode speed tables from a PhysicData_Dll component, falling back to defaults when the
 * component is absent. It also adopts the model's collision cylinders. Each tick first re-syncs
 * the move speed with the animator's speed-mode parameter when syncing is enabled, then moves the
 * cylinders with the entity unless physics status is 0. TryGetSpeed chooses a speed entry for an
 * action mode by weighted random choice.
 */
using game.ai.entity;
using game.mono.data;
using game.physic;
using pure.ticker;
using pure.stateMachine;
using pure.database;
using pure.physic;
using pure.utils.animation;
using pure.utils.memory;
using game.ai.entity.handler.punch;
using UnityEngine;
using System.Collections.Generic;
namespace game.ai.auxliliary
{
    public class Aux_Physic : IAuxPhysic, IAuxInternalTick
    {
        public Collider collider { get; private set; }
        public Animator animator { get; private set; }
        int _orientlockcount;
        /// <summary>
        /// Reused across model changes; cleared and refilled in ChangeModel.
        /// </summary>
        readonly List<CollideWall> _cylinders = new List<CollideWall>();

        public IList<CollideWall> cylinders
        {
            get { return _cylinders; }
        }
        public float orientInterpolate { get; set; }
        public int orientIntepolateLockCount { get { return _orientlockcount; }
            // Negative values are clamped to 0, so lock and unlock calls that are out of step
            // cannot drive the count below zero.
            set {
                if (value < 0) { value = 0; }
                _orientlockcount = value;
            }
        }
        public float weight { get; set; }
        public float collideLevel { get; set; }
        public HitAnimationTime hitTime
        {
            get;
            private set;

        }

        public IPunchSetting punch
        {
            get;
            private set;
        }
        IModelEntity _entity;

        void IAuxiliary.SetEntity(IEntity en)
        {
            // ChangeModel and Tick dereference _entity, so SetEntity must run first.
            _entity = (IModelEntity)en;
        }

        void IAuxiliary.Enter()
        {
        }

        public void ChangeModel(GameObject o)
        {
            collider = o.GetComponentInChildren<Collider>();
            animator = o.GetComponentInChildren<Animator>();

            float height, radius;
            var capsule = collider as CapsuleCollider;
            // CapsuleCollider direction 1 is the Y axis, so only an upright capsule gives its
            // radius and height directly.
            if (capsule && capsule != null && capsule.direction == 1)
            {
                radius = capsule.radius;
                height = capsule.height;
            }
            else if (collider)
            {
                var bounds = collider.bounds;
                var size = bounds.size;
                // A bounds size of (1, 2, 3) gives radius max(1, 3) * 0.5 = 1.5 and height 2.
                radius = Mathf.Max(size.x, size.z) * 0.5f;
                height = size.y;
            }
            else
            {
                // With no collider the defaults are height 2 and radius 0.2.
                height = 2f;
                radius = 0.2f;
            }
            _entity.radius = radius;
            _entity.height = height;
            var data = o.GetComponentInChildren<PhysicData_Dll>();
            if (data)
            {
                // Current, synced and raw speed all start from the model's speed; _rawspeed is
                // what sync_animator_mode falls back to.
                _entity.speed = _speed = _rawspeed = data.speed;
                _entity.rvo = data.rvoData;
                collideLevel = data.collideLevel;
                weight = data.weight;
                _speedData = data.speedData;
                orientInterpolate = data.orientInterpolate;
                hitTime = data.hitTime;
                _syncAnimator = data.syncAnimator;
            }
            else
            {
                _entity.speed = _speed = _rawspeed =0;
                orientInterpolate = 0;
                weight = 0;
                hitTime = HitAnimationTime.Default;
                _speedData = ZeroBuffer<SpeedData>.Buffer;
                _syncAnimator = false;
            }

            punch = o.GetComponent<IPunchSetting>() ?? DefaultPunch.Default;

            var cylinders = o.GetComponentInChildren<AirCylinder_Dll>();
            // The old model's cylinders are dropped even when the new model has none.
            _cylinders.Clear();
            if (cylinders)
            {
                foreach (var c in cylinders.units)
                {
                    // Units whose transform is gone are skipped. The others are tagged with this
                    // entity's id and triangle and weighted by collideLevel, so collision can
                    // trace a wall back to its host.
                    if (!c.transform) { continue; }
                    c.type = CollideWall.HostType.Entity;
                    c.triangle = _entity.triangle;
                    c.entityId = _entity.id;
                    c.weight = collideLevel;
                    c.UpdatePosition();
                    _cylinders.Add(c);
                }
            }
          
            
        }
        bool _syncAnimator;
        float _speed;
        float _rawspeed;
        SpeedData[] _speedData = ZeroBuffer<SpeedData>.Buffer;
        public bool TryGetSpeed(ActionMode mode, out SpeedData speed)
        {
            // In animator-sync mode the per-mode table is not used; the current synced speed is
            // returned with false.
            if (_syncAnimator)
            {
                speed = new SpeedData { speed = _speed, mode = mode,speedMode = 0 };
                return false;
            }
            using (var l = new RecycleListVO<SpeedData>())
            {
                var list = l.list;
                foreach (var s in _speedData)
                {
                    if (s.mode == mode)
                    {
                        list.Add(s);
                    }
                }
                // Weighted choice. For weights 1 and 3 the sum is 4; nextRandom 0.5 gives tar 2,
                // which fails 2 < 1, then passes 2 < 4, so the second entry is chosen.
                if (list.Count > 1)
                {
                    float sum = 0;
                    for (int i = 0; i < list.Count; i++)
                    {
                        sum += list[i].weight;
                    }
                    float pos = 0;
                    // The first entry is the result if tar reaches past every cumulative weight.
                    speed = list[0];
                    float tar = _entity.nextRandom * sum;
                    for (int i = 0; i < list.Count; i++)
                    {
                        float weight = list[i].weight;
                        if (tar < weight + pos)
                        {
                            speed = list[i];
                            break;
                        }
                        pos += weight;
                    }
                    return true;
                }
                if (list.Count == 1)
                {
                    speed = list[0];
                    return true;
                }
                // No entry for this mode: the current base speed is returned with false, telling
                // the caller that no table entry matched.
                speed = new SpeedData { speed = _speed, mode = mode,speedMode = 0 };
                return false;
            }
        }
        public bool TryGetSpeed(out SpeedData speed)
        {
            return TryGetSpeed(_entity.mode, out speed);
        }

        private void sync_animator_mode()
        {
            if (!_syncAnimator)
            {
                return;
            }
            // Reads the animator's SpeedMode parameter as an int and uses the first table entry
            // with that speedMode; if none matches, the raw model speed is restored.
            int mod = (int)_entity.animCollection.main[pure.utils.animation.AnimatorType.SpeedMode].value;
            foreach (var s in _speedData)
            {
                if (s.speedMode == mod)
                {
                    _entity.speed = _speed = s.speed;
                    return;
                }
            }
            _entity.speed = _speed = _rawspeed;
            return;
        }

       

        void ITicker.Tick(double now)
        {
            sync_animator_mode();
            PhysicMode status = (PhysicMode)_entity.physicStatus;
            // A physics status of 0 leaves the cylinders in place; Aux_PinBone sets this while it
            // pins the entity.
            if (status == 0)
            {
                return;
            }
            var num = _cylinders.Count;
            for (int i = 0; i < num; i++)
            {
                var wall = _cylinders[i];
                wall.triangle = _entity.triangle;
                // The current status is passed as the wall's rvo value before it recomputes its
                // position.
                wall.rvo = status;
                wall.UpdatePosition();
            }
        }
        void IAuxiliary.Exit()
        {

        }
    }
}
