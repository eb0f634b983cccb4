/*
 * Spawns numParticles pooled copies of prefab under a generated child container and moves each one
 * with a wander steering behaviour. Play clears the container, rebuilds the per-particle entries
 * when the count changed, binds each entry to this component and starts it. Update then ticks
 * every entry each frame. Each entry keeps a target on a circle of radius wanderRadius that
 * jitters every frame, steers its velocity toward it under force and speed caps, and places its
 * instance at the resulting local position mapped through this component's transform. Disabling or
 * destroying the component clears the container.
 */
using System;
using pure.utils.memory;
using UnityEngine;
using pure.utils.mathTools;

namespace game.mono.fx {
    /// <summary>
    /// 游荡粒子创建器
    /// </summary>
    public abstract class WanderParticle_Dll : MonoBehaviour {
        /// <summary>
        /// Parent of every spawned instance; HideFlags.DontSave keeps the generated object out of
        /// saved scenes.
        /// </summary>
        [NonSerialized]
        private Transform _container;

        /// <summary>
        /// One steering state per particle; replaced by fresh, unbound entries whenever the
        /// particles are cleared.
        /// </summary>
        private wander_entry[] _entries;


        public GameObject prefab;

        public bool playOnAwake = true;

        public int numParticles;


        /// <summary>
        /// Divides the steering force each tick (velocity += force / weight), so a weight of 2
        /// halves the acceleration.
        /// </summary>
        public float weight = 1;

        public float wanderRadius = 5.0f;

        public float wanderJitter = 5.0f;

        public float startVelocity = 1.0f;

        public float maxVelocity = 10.0f;

        public float maxForce = 1.0f;

        private void ensure_container() {
            // Unity's overloaded bool check also treats a destroyed container as missing, so it is
            // recreated.
            if (!_container) {
                var ins = new GameObject("container") {
                    hideFlags = HideFlags.DontSave
                };
                ins.transform.SetParent(transform, false);
                ins.transform.localPosition = Vector3.zero;
                ins.transform.localRotation = Quaternion.identity;

                _container = ins.transform;
            }
        }

        protected void Start() {
        }

        protected void OnEnable() {
            // With playOnAwake every enable restarts the effect, and OnDisable clears it, so
            // re-enabling respawns all particles.
            if (!playOnAwake)
                return;

            Play();
        }

        private void make_entries() {
            // The array is reused only when its length still equals numParticles.
            if (_entries == null || _entries.Length != numParticles) {
                _entries = new wander_entry[numParticles];
                for (var i = 0; i < numParticles; i++) {
                    _entries[i] = new wander_entry();
                }
            }
        }

        public void Play() {
            ensure_container();
            remove_children();
            ensure_container();

            // Without a prefab the cleared entries stay unbound, so Update still visits them but
            // each Tick returns at once.
            if (!prefab)
                return;

            make_entries();
            for (var i = 0; i < numParticles; i++) {
                // setting must be assigned before Start, which reads prefab, the container, the
                // layer and the velocity and radius values from it.
                _entries[i].setting = this;
                _entries[i].Start();
            }
        }

        private void remove_children() {
            if (_container)
                _container.RemoveAllChildren();
            if (_entries != null) {
                for (var i = 0; i < _entries.Length; i++) {
                    // Entries are replaced rather than nulled so Update's loop never meets a null;
                    // the new ones have no setting and do nothing.
                    _entries[i] = new wander_entry();
                }
            }
        }

        protected void Update() {
            if (_entries != null) {
                foreach (var e in _entries) {
                    e.Tick();
                }
            }
        }

        protected void OnDisable() {
            remove_children();
        }

        protected void OnDestroy() {
            remove_children();
            if (_container)
                GameObjectUtils.DestroyImmediate(_container);
        }


        /// <summary>
        /// Steering state of one particle; _position is local to the owning component's transform.
        /// </summary>
        class wander_entry {
            #region POSTCLEANFIELD

            private Vector3 _velocity = Vector3.zero;
            private Vector3 _target = Vector3.zero;
            private Vector3 _position = Vector3.zero;

            public WanderParticle_Dll setting;
            private Transform _player;

            #endregion

            #region METHOD

            internal void Start() {
                var layer = setting.gameObject.layer;

                _player = GameObjectPool.Get(setting.prefab, LifeMode.SceneLife).transform;
                _player.SetParent(this.setting._container);
                _player.localPosition = Vector3.zero;
                
                // The layer is applied to the whole hierarchy only when the root's layer differs.
                if (_player.gameObject.layer != layer) {
                    _player.SetLayerRecusive(layer);
                }

                GameObjectUtils.SetActive(_player.gameObject, true);

                // Degrees to radians; with wanderRadius 5 and an angle of 90° the first target is
                // (0, 0, 5).
                var angle = UnityEngine.Random.Range(0f, 360f) * (Mathf.PI / 180.0f);
                _target = new Vector3(setting.wanderRadius * Mathf.Cos(angle), 0, setting.wanderRadius * Mathf.Sin(angle));
                // Both components equal startVelocity before the random Rotate, so the unrotated
                // length is startVelocity·√2.
                _velocity = new Vector3(setting.startVelocity, 0, setting.startVelocity);

                _velocity = _velocity.Rotate(UnityEngine.Random.value * 360f);
                _position = Vector3.zero;
            }

            internal void Tick() {
                if (setting == null)
                    return;

                move_target();

                var difVec = _target - _position;

                // Within 0.001 of the target the particle neither moves nor updates its transform
                // this frame.
                if (difVec.magnitude < 0.001)
                    return;

                // Force is capped at maxForce and added once per tick, not scaled by deltaTime;
                // e.g. a 4-unit gap with maxForce 1 and weight 1 adds 1 to velocity.
                var force = Vector3.ClampMagnitude(difVec, setting.maxForce);
                _velocity += force / setting.weight;

                _velocity = Vector3.ClampMagnitude(_velocity, setting.maxVelocity);
                _position += _velocity * Time.deltaTime;
                // Mapping through localToWorldMatrix makes the swarm follow the component; LookAt
                // runs before the move, so the instance faces the new point from its old position.
                var worldPos = setting.transform.localToWorldMatrix.MultiplyPoint(_position);
                _player.LookAt(worldPos);
                _player.position = worldPos;
            }

            private void move_target() {
                // E.g. wanderJitter 5 and deltaTime 0.02 give 10, so x and z each shift by up to
                // ±10 before the target is pushed back onto the wanderRadius circle.
                var jitterTmp = setting.wanderJitter * Time.deltaTime * 100;
                var target = _target;
                target += new Vector3(UnityEngine.Random.Range(-1f, 1f) * jitterTmp, 0, (UnityEngine.Random.Range(-1f, 1f) * jitterTmp));
                target = target.normalized * setting.wanderRadius;
                _target = target;
            }

            #endregion
        }
    }
}
