/*
 * Leaves fading copies of a prefab at this object's position whenever a bullet is rendered. On
 * each Modify call it first resolves a prefab once, from the bullet host's RendererCore at the
 * hashed bone. It then runs a tick that spawns up to qty pooled copies per interval and fades
 * every live copy's alpha from 1 to 0 over ghostLife seconds. Each copy gets its own material
 * instances, which release_entry destroys before restoring the prefab's shared materials and
 * returning the object to the pool. OnEnable and OnDisable reset the cached prefab and timer, and
 * OnDisable also releases every live copy.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.ai.firefx;
using pure.utils.material;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.fx
{
    public abstract class BulletGhost_Dll : MonoBehaviour, IBulletRenderModifier
    {
        public float ghostLife = 2;
        /// <summary>
        /// Minimum number of seconds, measured with Time.time, between two spawn rounds.
        /// </summary>
        public float internval = 0.1f;
        /// <summary>
        /// Degrees of yaw added for each spawned copy when followSelf is off; with step 30 and qty
        /// 2, the first round gets yaw 0 and 30 and the next gets 60 and 90.
        /// </summary>
        public float step = 30;
        public int qty = 1;

        /// <summary>
        /// Hashed once in Start, and the hash selects which prefab RendererCore.GetPrefab returns.
        /// </summary>
        public string bone = "RWeapon0";


        public bool followSelf;

        private readonly List<GhostEntry> _entries = new List<GhostEntry>();
        private GameObject _prefab;
        private int _bone;
        private Material[] _sharedMaterials;
        private float _fireTime;
        /// <summary>
        /// Running yaw total for new copies, reset in OnEnable.
        /// </summary>
        private float _step;

        protected void Start()
        {
            _bone = RoleBone.Hash(bone);
        }

        protected void OnEnable()
        {
            _fireTime = 0;
            _step = 0;
            _prefab = null;
            _sharedMaterials = null;
        }

        private static void release_entry(GhostEntry e)
        {
            // These materials were created per copy by reading Renderer.materials, so they are
            // destroyed here rather than going back to the pool with the object.
            foreach (var m in e.materials)
                Destroy(m);

            if (!e.renderer)
                return;

            // Puts back the prefab's shared materials so that the pooled object comes out of the
            // pool again looking like the prefab.
            e.renderer.sharedMaterials = e.shared;

            if (e.obj)
            {
                GameObjectUtils.SetActive(e.obj, false);
                GameObjectPool.Back(e.obj);
            }
        }


        protected void OnDisable()
        {
            foreach (var e in _entries)
            {
                release_entry(e);
            }

            _entries.Clear();

            _fireTime = 0;
            _prefab = null;
            _sharedMaterials = null;
        }

        private void set_prefab(GameObject p)
        {
            if (_prefab == p)
                return;

            _sharedMaterials = null;
            _prefab = p;
            Renderer r = _prefab ? _prefab.GetComponentInChildren<Renderer>() : null;
            if (r != null && null != r)
            {
                _sharedMaterials = r.sharedMaterials;
            }
        }

        private void make_prefab(IBullet b)
        {
            // The prefab is resolved only once; OnEnable and OnDisable clear _prefab so that the
            // next Modify looks it up again.
            if (_prefab)
                return;

            var h = b.host;

            if (h == null)
                return;

            var core = h.GetAttach<RendererCore>();
            if (core == null)
                return;
            set_prefab(core.GetPrefab(_bone));
        }

        private void make_entry()
        {
            if (!_prefab || _sharedMaterials == null)
                return;


            float now = Time.time;

            // Rate limit: with internval 0.1, a spawn at time 5.0 sets _fireTime to 5.1, and any
            // call before that returns here.
            if (now < _fireTime)
                return;
            _fireTime = now + internval;

            for (int i = 0; i < qty; i++)
            {
                var go = GameObjectPool.Get(_prefab);

                Renderer r = go.GetComponentInChildren<Renderer>();
                if (!r)
                    return;


                // Reading materials yields per-renderer copies, so fading one copy's alpha does
                // not touch the prefab or the other copies.
                Material[] materials = r.materials;
                r.materials = materials;
                var entry = new GhostEntry
                {
                    time = now,
                    due = now + ghostLife,
                    obj = go,
                    materials = materials,
                    shared = _sharedMaterials,
                    renderer = r,
                };


                // Parenting to the scene root keeps the copy where it was spawned instead of
                // letting it move with this object.
                go.transform.SetParent(manager.SceneCenter.rootTransform);

                if (go.layer != gameObject.layer)
                {
                    pure.utils.memory.GameObjectUtils.SetLayerRecusive(go.transform, gameObject.layer);
                }

                if (followSelf)
                {
                    go.transform.position = transform.position;
                    go.transform.rotation = transform.rotation;
                    go.transform.localScale = transform.localScale;
                }
                else
                {
                    go.transform.position = transform.position;
                    go.transform.rotation = Quaternion.Euler(0, _step, 0);
                }

                _step += step;
                GameObjectUtils.SetActive(go, true);
                _entries.Add(entry);
            }
        }

        private void internal_tick()
        {
            make_entry();

            float now = Time.time;
            // Finished copies are released inside the loop but removed after it, because removing
            // items from a list during foreach would throw.
            foreach (GhostEntry e in _entries)
            {
                e.tick(now);

                if (e.done)
                    release_entry(e);
            }

            _entries.RemoveAll(o => o.done);
        }

        void IBulletRenderModifier.Modify(IBullet b, GameObject go)
        {
            if (!enabled || !isActiveAndEnabled || !gameObject.activeInHierarchy)
                return;

            make_prefab(b);
            internal_tick();
        }

        private class GhostEntry
        {
            public GameObject obj;
            public Material[] materials;
            public Material[] shared;
            public Renderer renderer;
            public float time;
            public float due;
            public bool done = false;

            public void tick(float now)
            {
                // Fraction of the copy's life that has elapsed: with ghostLife 2 and 0.5 s
                // elapsed, phase is 0.25 and alpha is 0.75. A copy is marked done on the first
                // tick past its due time, and that tick writes alpha 0.
                var phase = (now - time) / (due - time);

                if (phase > 1)
                {
                    phase = 1;
                    done = true;
                }

                var alpha = Mathf.Lerp(1, 0, phase);

                foreach (var material in materials)
                {
                    material.SetFloat(ShaderProperty.Alpha, alpha);
                }
            }
        }
    }
}
