/*
 * Spawns pooled effect prefabs at the entity's position each time its animator reports a
 * ground-hit event. Add registers one reference-counted slot per prefab. Only slots whose count is
 * above zero fire, and Tick drops slots whose count is zero. Enter hooks on_fire to an
 * animator_watcher component on the entity's animator, Exit unhooks it, and each spawned instance
 * is tracked by a foot_player that returns it to the pool after the slot's duration in unscaled
 * time.
 */
using pure.assetdb;
using pure.database;
using pure.scene.asset;
using pure.stateMachine;
using pure.ticker;
using pure.utils.animation;
using pure.utils.memory;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace game.ai.entity.foot
{
    public class Aux_FootEffectRenderer : IAuxInternalTick
    {
        /// <summary>
        /// The count starts at zero, so a slot fires and survives Tick only after its caller calls
        /// Use.
        /// </summary>
        class effect_slot : IRefCounter
        {
            int _usage;
            internal GameObject prefab { get; }
            internal float duration { get; }
            internal effect_slot(GameObject go, float d)
            {
                prefab = go;
                duration = d;
            }

            void IRefCounter.Use()
            {
                _usage++;
            }

            void IRefCounter.Release()
            {
                _usage--;
            }
            internal bool available { get { return _usage > 0; } }
        }
        /// <summary>
        /// Selects slots with no users for removal by RemoveOn.
        /// </summary>
        struct remove_struct : ArrayUtils.ICheck<effect_slot>
        {
            public bool Check(effect_slot v)
            {
                return !v.available;
            }
        }
        List<effect_slot> _effects = new List<effect_slot>();
        List<foot_player> _players = new List<foot_player>();

        protected class animator_watcher : MonoBehaviour
        {
            internal Action callback;
            /// <summary>
            /// Every event other than the ground hit is ignored.
            /// </summary>
            protected void fire_animator_event(int e)
            {
                if (e == AnimatorType.HIT_GROUD_EVENT)
                {
                    if (callback != null)
                    {
                        callback.Invoke();
                    }
                }
            }
        }
        class foot_player
        {
            GameObject _instance;
            readonly float _due;
            internal foot_player(GameObject go, float duration)
            {
                _instance = go;
                // Expiry uses unscaled time, so effects last the same real time at any time scale.
                _due = SystemTime.unityUnScaleTime + duration;
            }
            internal bool move_next()
            {
                bool running = true;
                if(SystemTime.unityUnScaleTime>_due)
                {
                    if (_instance)
                    {
                        // The instance goes back to the pool unless it was destroyed; either way
                        // the player then reports that it is done.
                        GameObjectPool.Back(_instance);
                        _instance = null;
                    }
                    running = false;
                }
                return running;
            }
        }

        static animator_watcher get_watcher(Component a)
        {
            var watcher = a.GetComponent<animator_watcher>();
            // The watcher is added on first use and reused by later calls.
            if (!watcher)
            {
                watcher = a.gameObject.AddComponent<animator_watcher>();
            }
            return watcher;
        }
        animator_watcher _watcher;
        IModelEntity _entity;
        
        void on_fire()
        {
            for(int i=0;i<_effects.Count;i++)
            {
                var effect = _effects[i];
                if(effect.available && effect.prefab)
                {
                    var instance = GameObjectPool.Get(effect.prefab, LifeMode.SceneLife);
                    GameObjectUtils.SetActive(instance, true);
                    instance.transform.position = _entity.position;
                    instance.transform.eulerAngles = new Vector3(0, _entity.orientation, 0);
                    var fx = instance.GetComponent<FxBulletPrefab_Dll>();
                    if(fx)
                    {
                        fx.Play();
                    }
                    _players.Add(new foot_player(instance, effect.duration));
                }
            }
        }
        /// <summary>
        /// Repeated registrations of one prefab share a slot and its count, and a duration passed
        /// on a later call is ignored.
        /// </summary>
        public IRefCounter Add(GameObject prefab, float duration)
        {
            for (int i = 0; i < _effects.Count; i++)
            {
                if (_effects[i].prefab == prefab)
                {
                    return _effects[i];
                }
            }
            var val = new effect_slot(prefab, duration);
            _effects.Add(val);
            return val;
        }

        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = entity as IModelEntity;
        }

        void IAuxiliary.Enter()
        {
            var original = _entity.physic.animator;
            _watcher = get_watcher(original);
            // Removing before adding keeps a single subscription if Enter runs twice on the same
            // watcher.
            _watcher.callback -= on_fire;
            _watcher.callback += on_fire;
        }
        void ITicker.Tick(double now)
        {
            // A slot that was added but never used is removed here on the next tick.
            _effects.RemoveOn(new remove_struct());
            // Iterating backwards lets finished players be removed in place.
            for (int i = _players.Count-1; i >= 0; i--)
            {
                if (!_players[i].move_next())
                {
                    _players.RemoveAt(i);
                }
            }
        }
        void IAuxiliary.Exit()
        {
            if (_watcher)
            {
                _watcher.callback -= on_fire;
                _watcher = null;
            }
        }
    }
}
