/*
 * Shows a pooled marker effect on this entity while it is the HostFocus target of the scene's
 * follow target, and hides the marker otherwise. Each tick recomputes whether the marker should
 * show. On a change it takes the marker from the GameObject pool or returns it, and it moves the
 * marker to the entity's position. Exit returns the marker at once and sets a flag, so later ticks
 * keep returning it instead of showing it again.
 */
using game.ai.entity;
using game.manager;
using game.mono.mono;
using game.mono.range;
using pure.scene.asset;
using pure.stateMachine;
using pure.ticker;
using UnityEngine;
using pure.utils.memory;
using pure.utils.mathTools;

namespace game.ai.auxliliary {

    public class Aux_AttackFocus : IAuxInternalTick {
        private readonly GameObject _prefab;
        private Transform _self;
        private IModelEntity _entity;
        /// <summary>
        /// Entity id cached in SetEntity; each tick compares it with the follow target's HostFocus
        /// slot.
        /// </summary>
        private long _me;
        private bool _active;
        
        private bool _exit;


        public bool activated {
            get { return _active; }
            set {
                if (_active != value) {
                    _active = value;
                    if (!_active && _self) {
                        GameObjectPool.Back(_self.gameObject);
                        _self = null;

                    } else if (_active && !_self) {
                        GameObject go = GameObjectPool.Get(_prefab, LifeMode.SceneLife);
                        _self = go.transform;
                        GameObjectUtils.SetActive(go, true);

                        var gbprefab = go.GetComponent<FxBulletPrefab_Dll>();
                        if (gbprefab) {
                            gbprefab.Play();
                        }   
                        _self.SetParent(SceneCenter.rootTransform);
                    }
                }
            }
        }

        /// <summary>
        /// The setter acts only on a change. Turning off returns the marker to the pool. Turning on
        /// takes a marker, plays its FxBulletPrefab_Dll if one is present and parents it under the
        /// scene root, so its position comes only from what Tick assigns.
        /// </summary>
        private bool active {
            set {
                if (_active != value) {
                    _active = value;
                    if (!_active && _self) {
                        GameObjectPool.Back(_self.gameObject);
                        _self = null;

                    } else if (_active && !_self) {
                        GameObject go = GameObjectPool.Get(_prefab, LifeMode.SceneLife);
                        _self = go.transform;
                        GameObjectUtils.SetActive(go, true);

                        var gbprefab = go.GetComponent<FxBulletPrefab_Dll>();
                        if (gbprefab) {
                            gbprefab.Play();
                        }   
                        _self.SetParent(SceneCenter.rootTransform);
                    }
                }
            }
        }


        public Aux_AttackFocus (GameObject prefab) {
            _prefab = prefab;
        }

        void IAuxiliary.SetEntity (IEntity val) {
            _entity = (IModelEntity) val;
            _me = _entity.id;
        }

        void IAuxiliary.Enter () { }

        void ITicker.Tick (double now) {
            if (_exit) {
                do_exit();
            } else {
                // A follow target that is not an IModelEntity counts as no focus, so the marker is
                // hidden.
                var focus = SceneCenter.followTarget as IModelEntity;
                active = focus != null && focus.targets.GetSlot(TargetType.HostFocus) == _me;
                if (_self) {
                    _self.position = _entity.position;
                }
            }
        }

        private void do_exit () {
            if (_self) {
                GameObjectPool.Back(_self.gameObject);
                _self = null;
            }
        }

        void IAuxiliary.Exit () {
            do_exit();
            _exit = true;
        }
    }
}
