/*
 * Shows a mount model for one child slot of an entity, playing optional scene-tree sequences when
 * mounting and dismounting. Each tick compares the main slot, updates animator and shaders, and
 * restarts build on any invalidation. build first runs remove to its end, then loads and pools the
 * prefab and mounts it, possibly after an OnMount sequence played on a temporary MountEntity.
 * Removal can hand the model to a temporary entity that plays OffMount, while _removing and
 * stopSupport hold the slot until delayOff has passed.
 */
using System.Collections;
using System.Collections.Generic;
using game.ai.auxliliary;
using game.ai.scenetree;
using game.manager;
using game.mono.data;
using pure.assetdb;
using pure.physic;
using pure.stateMachine.core;
using pure.utils.color;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace game.ai.entity
{
    public class MountRenderer : ChildRendererCore
    {
        private Material[] _materials;
        private Renderer _renderer;
        private Animator _animator;

        private IEnumerator _process;

        private readonly AnimCollection.Collection _ac = new AnimCollection.Collection();
        private readonly ShaderCollection.Collection _sc = new ShaderCollection.Collection();

        private RenderSlot _main;

        private MountEntity _mount;
        private MountData_Dll _mountData;

        private InvalidateCache _invalid;

        /// <summary>
        /// False when hidden or when the slot has no mount; build stops on this both before and
        /// after loading.
        /// </summary>
        private bool mountVisible
        {
            get { return visible && _main.Available(); }
        }

        public override ColorMatrix colorTransform { get; set; }

        private void check_renderdata()
        {
            RenderPart rp = entity.renderCollection[namehash];
            var m = rp.main;
            if (m != _main)
            {
                _main = m;
                _invalid.Add(InvalidateType.Prefab);
            }
        }

        protected override void OnTick(ref ChildContext ctx)
        {
            check_renderdata();

            if (_animator)
            {
                _ac.Update(_animator, entity.animCollection.main);
            }
            if (_renderer)
            {
                _sc.Update(_materials, _renderer, entity.shaderCollection.main);
            }

            // A new build replaces any running one. If an abandoned build was still inside
            // OnMount, _mount stays set, and the next remove takes the bypass path.
            if (!_invalid.Empty())
            {
                _process = build();
            }

            if (_process != null && !_process.MoveNext())
            {
                _process = null;
            }
        }


        private IEnumerator build()
        {

            _invalid.Clear();

            var e = @remove();

            while (e.MoveNext())
            {
                yield return null;
            }

            
            if (!mountVisible)
            {
                yield break;
            }

            var loader = new PrefabLoader();

            e = loader.Load(_main.prefab);

            while (e.MoveNext())
            {
                yield return null;
            }

            if (!loader.prefab)
            {
                yield break;
            }

            // Checked again because visibility can change while the prefab loads.
            if (!mountVisible)
            {
                yield break;
            }

            prefab = loader.prefab;
            var o = GameObjectPool.Get(prefab);
            GameObjectUtils.SetActive(o, true);
            _mountData = prefab.GetComponent<MountData_Dll>();

            SourceMount surce;
            // With an OnMount sequence, the pooled object is placed at the world origin under the
            // scene root and driven by a temporary MountEntity until the runner reports Done. The
            // entity is created with clear false, so disposing it leaves the object for mount_on.
            if (_mountData && _mountData.TryGet(MountAction.OnMount, out surce))
            {

                o.transform.position=Vector3.zero;
                o.transform.SetParent(SceneCenter.rootTransform,false);
                _mount = create_temp(o,false);
                _mount.MoveTo(Vector3.zero);
                _mount.orientation = entity.orientation;
                var runner = new Aux_SceneTreeRunner(surce.root);
                _mount.treeRunner = runner;
                _mount.Attach(runner);
                while (!runner.Done)
                {
                    yield return null;
                }
                mount_on(o);
                _mount.Dispose();
                _mount = null;
            }
            else
            {
                mount_on(o);
            }
        }

        

        /// <summary>
        /// Makes o the model and places it at the origin of root. It caches the renderer, animator
        /// and materials, then resets the collections before updating them so the new materials
        /// pick up the current shader state.
        /// </summary>
        private void mount_on(GameObject o)
        {
            model = o;
            transform.SetParent(root,false);
            transform.localPosition = Vector3.zero;

            _renderer = o.GetComponentInChildren<Renderer>();
            _animator = o.GetComponentInChildren<Animator>();

            _materials = _renderer.GetMaterials();

            AttachToBone();

            _ac.Reset();
            _ac.Update(_animator, entity.animCollection.main);

            _sc.Reset();
            _sc.Update(_materials, _renderer, entity.shaderCollection.main);

            stopSupport = false;


            Invoke();
        }

        /// <summary>
        /// Forgets the model and its renderer state and notifies listeners; the GameObject itself
        /// is not touched here.
        /// </summary>
        private void remove_mount()
        {
            _materials = null;
            model = null;
            _animator = null;
            _renderer = null;
            Invoke();
        }

        /// <summary>
        /// Not off while a model exists or while a dismount is still counting down.
        /// </summary>
        public override bool isOff
        {
            get
            {
                if (model)
                {
                    return false;
                }
                if (_removing)
                {
                    return false;
                }
                return true;
            }
        }

        public override bool IsRendering()
        {
            return model;
        }

        /// <summary>
        /// Used when a removal interrupts an OnMount sequence. The runner is detached, and the
        /// temporary entity is switched to clear its object on disposal. A ByPass sequence, if
        /// present, plays first and marks the entity for disposal when it completes; otherwise the
        /// entity is disposed immediately.
        /// </summary>
        private void run_bypass()
        {
            var temp = _mount;
            _mount = null;
            if (temp.treeRunner != null)
            {
                temp.Detach(temp.treeRunner);
                temp.treeRunner = null;
            }
            temp.render.clearObjectAsDisposed = true;
            SourceMount surce;
            if (_mountData &&_mountData.TryGet(MountAction.ByPass, out surce))
            {
                var runner = new Aux_SceneTreeRunner(surce.root);
                temp.Attach(runner);
                runner.completeEvent.AddListener(_ =>temp.MarkWillDispose());
            }
            else
            {
                temp.Dispose();
            }
            remove_mount();
        }

        private bool _removing = false;

        /// <summary>
        /// Mount data is dropped first, so a later build starts fresh. Without data, the model is
        /// cleared at once. With data, support stops and _removing stays true for delayOff of
        /// entity time, counted from after the OffMount handoff.
        /// </summary>
        private IEnumerator @remove()
        {
            if (_mount != null)
            {
                run_bypass();
                yield break;
            }
            MountData_Dll md = _mountData;
            var o = model;

            _mountData = null;

            if (!o)
            {
                yield break;
            }

            if (!md)
            {
                remove_mount();
                yield break;
            }
            

            stopSupport = true;
            _removing = true;
            SourceMount surce;
            if (md.TryGet(MountAction.OffMount, out surce))
            {
                // The object keeps its world pose under the scene root and goes to a temporary
                // entity created with clear true, so disposing that entity when the sequence
                // completes also clears the object.
                transform.SetParent(SceneCenter.rootTransform,true);
                var temp = create_temp(o, true);
                temp.MoveTo(o.transform.position);
                temp.orientation = entity.orientation;
                var runner = new Aux_SceneTreeRunner(surce.root);
                runner.completeEvent.AddListener(_ =>temp.MarkWillDispose());
                temp.Attach(runner);
            }

            remove_mount();

            double start = entity.time.time;
            while (entity.time.time-start<=md.delayOff)
            {
                yield return null;
            }

            stopSupport = false;
            _removing = false;
        }
        
        /// <summary>
        /// Temporary entities share the owner's nav layer, target the owner as Current, take the
        /// object's instance id as their runtime id and are registered with EntityManager.
        /// </summary>
        private MountEntity create_temp(GameObject o,bool clear)
        {
            MountEntity temp = new MountEntity(o,clear);
            temp.navLayer = entity.navLayer;
            temp.targets = temp.targets.Set(TargetType.Current, entity);
            temp.runtimeId = o.GetInstanceID();
            EntityManager.Add(temp);
            return temp;
        }

        /// <summary>
        /// Minimal entity that wraps the mount object in a SingleRenderer, with no physics and the
        /// Temp entity type.
        /// </summary>
        private class MountEntity : NativeEntity
        {
            internal SingleRenderer render;
            internal Aux_SceneTreeRunner treeRunner;
            internal MountEntity(GameObject o,bool clear)
            {
                render = new SingleRenderer(o) {clearObjectAsDisposed = clear};
                Attach(render);
                physicStatus = PhysicMode.None;
                entityType = EntityType.Temp;
            }
        }
    }
}
