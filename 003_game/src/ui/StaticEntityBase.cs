/*
 * Gives a fixed-position scene entity the movable and map-object members of ISceneObject, most as
 * plain properties with no behaviour. The position given at construction is stored and is
 * published on the first tick that finds a navigator for the entity's nav layer. That tick also
 * inserts the entity into the scene's AOI. Disposal removes the entity from the map registry and
 * the entity manager and releases its component cache.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.mono.data;
using game.physic;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.utils.mathTools;
using UnityEngine;
using XLua;

namespace game.ui
{

    public abstract class StaticEntityBase : Entity, ISceneObject
    {
        public NearbyData nearbyData { get; set; }

        private Vector3 _transformPosition;
        public override void Tick(double now)
        {
            // A destroyed or missing transform stops the update.
            if (!transform) return;
            // _transformPosition is set only by the constructor, so once position matches it every
            // later tick returns here.
            if (_transformPosition == position) return;
            // The out argument stores the navigator even when the lookup fails, and the position
            // is published only after a lookup succeeds.
            if (!manager.EntityManager.TryGetNavigator(navLayer, out _navScene))
                return;
            position = _transformPosition;
            manager.SceneCenter.aoi.Insert(this);
        }

        public override void Initialize()
        {

        }

        public void MoveTo(Vector3 coords)
        {
        }

        public Transform transform { get; }

        public Vector3 position { get; protected set; }

        public Vector3 localPosition => position;


        /// <summary>
        /// 碰撞半径
        /// </summary>
        public float radius { get; set; }

        public float speed { get; set; }

        public float DistanceTo(IMovable tgt)
        {
            return VectorMath.ToVec2(tgt.position - position).magnitude;
        }

        public Vector3 velocity { get; set; }
        public Vector3 preferVelocity { get; set; }
        public float maxSpeed { get; set; }
        public float height { get; set; }

        public int triangle { get; set; }
        public short navLayer { get; set; }

        private ComponentCache _componentCache = new ComponentCache();
        private IPhysicScene _navScene;

        public IPhysicScene navScene => _navScene;
        public IAoiBlock aoiblock { get; set; }

        public IAoi aoi => manager.SceneCenter.aoi;

        public PhysicStatus physicStatus { get; set; }
        public Movement movement { get; set; }
        public RvoData rvo { get; set; }

        public int missionSymbol { get; set; }

        public IMapIconGenerator mapGenerator { get; set; }
        public EntityType entityType { get; set; }


        [System.Obsolete]
        public T GetComponentInChildren<T>()
        {
            // With no transform, the single lookup gives default(T) and the list lookup gives a
            // new empty array, instead of touching the cache.
            if (!transform) return default(T);
            return _componentCache.Get<T>(transform.gameObject);
        }

        [System.Obsolete]
        public IList<T> GetComponentsInChildren<T>()
        {
            if (!transform)
            {
                return new T[0];
            }
            return _componentCache.GetList<T>(transform.gameObject);
        }

        private void DisposeSelf()
        {
            MapManager.Remove(this);
            manager.EntityManager.Remove(this);
            if (_componentCache != null)
            {
                _componentCache.Dispose();
                // The cache is nulled after disposal so a second dispose skips it.
                _componentCache = null;
            }
        }

        protected override void DoDispose(bool disposing)
        {
            DisposeSelf();
            base.DoDispose(disposing);
        }

        protected StaticEntityBase(Transform t) : this(t, t.position)
        {
        }

        protected StaticEntityBase(Transform t, Vector3 myPos)
        {
            transform = t;
            _transformPosition = myPos;
            // -1 is the starting mission symbol for every static entity.
            missionSymbol = -1;
        }
    }




    
}
