/*
 * Concrete child of a ComplexRenderer that builds its model from the entity's render data, either
 * borrowing a scene NPC instance or taking a pooled copy of a loaded prefab. Each OnTick checks
 * whether the main render slot changed, restarts the build coroutine when the prefab is
 * invalidated, advances it one step, then syncs shaders, animator, bone visibility and the enabled
 * state of renderers. RemoveModel undoes the per-model state and gives the object back to where it
 * came from: a scene instance is re-parented and deactivated, a pooled copy goes back to the pool.
 * Invoke marks the parent's children dirty whenever the model or the render state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.manager;
using pure.utils.memory;
using UnityEngine;
using pure.utils.debug;
using pure.assetdb;
using XLua;
using game.mono;
using game.mono.avatar;
using game.mono.data;
using pure.scene.asset;
using game.mono.data.npc;
using pure.utils.color;
using pure.utils.task;

using Object = UnityEngine.Object;

namespace game.ai.entity
{
    [CSharpCallLua, BlackList]
    public class ChildRenderer : ChildRendererCore
    {
        /// <summary>
        /// Last main render slot seen; a different one invalidates the prefab.
        /// </summary>
        RenderSlot         _main;
        Animator            _animator;

        NpcInstance_Dll     _inst;

        FxBulletPrefab_Dll _fx;

        readonly SkinBoneEffect _skinEffect = new SkinBoneEffect();

        readonly ShaderCollection.Collection _sc = new ShaderCollection.Collection();
        readonly AnimCollection.Collection _ac = new AnimCollection.Collection();

        Transform   _sceneParent;
        InvalidateCache _invalid;

        gameobject_source _source;
        IEnumerator       _process;

        /// <summary>
        /// Starts true, so the first update only acts if rendering must be switched off.
        /// </summary>
        bool         _rendering = true;

        /// <summary>
        /// Both lists are refilled in build: renderers from the model's children, materials from
        /// those renderers.
        /// </summary>
        readonly List<Renderer>  _renderers = new List<Renderer>();
        readonly List<Material>  _materials = new List<Material>();

        public override ColorMatrix colorTransform { get; set; }

        void check_renderdata()
        {
            // The render collection is keyed by this child's name hash.
            var main = entity.renderCollection[namehash].main;
            if (main != _main)
            {
                _main = main;
                {
                    _invalid.Add(InvalidateType.Prefab);
                }
            }
        }

        void update_shader()
        {
            // Skipped until build has collected renderers.
            if (_renderers.Count > 0)
                _sc.Update(_materials, _renderers, entity.shaderCollection.main);
        }

        void update_animator()
        {
            if (!_animator)
                return;

            // With AnimatorSync the entity's main animation data drives this animator; otherwise
            // the entry under this child's name does, and a missing one skips the update.
            var ac = (setting & ChildRendererSetting.AnimatorSync) != 0 ? entity.animCollection.main : entity.animCollection[this.name];
            if (ac == null)
                return;

            _ac.Update(_animator, ac);
        }

        void update_bone_visible()
        {
            visible = entity.shaderCollection.GetVisible(this.namehash);
        }

        void update_render_visible()
        {
            var render = entity.visible && entity.shaderCollection.GetMaskVisible(namehash);
            // Acts only on a change, so renderer toggling, effect play or stop and Invoke happen
            // once per transition.
            if(render == _rendering)
                return;

            _rendering = render;
            foreach (var renderer in _renderers)
            {
                renderer.enabled = render;
            }

            if(_fx)
                _fx.SetActive(render);

            if (render)
                _skinEffect.Play();
            else
                _skinEffect.Stop();

            Invoke();
        }

        protected override void OnTick(ref ChildContext ctx)
        {
            check_renderdata();

            // A prefab invalidation replaces any running build with a fresh one.
            if (_invalid.Contains(InvalidateType.Prefab))
                _process = build();

            // One build step per tick; the finished coroutine is dropped.
            if (_process != null && !_process.MoveNext())
                _process = null;

            update_shader();
            update_animator();
            update_bone_visible();
            update_render_visible();
        }

        IEnumerator build()
        {
            // The flag clears on the first step, which runs in the same tick, so the next tick
            // does not restart the build.
            _invalid.Clear();

            NpcInstance_Dll inst;
            if (_main.rdisplay == RenderDisplay.DisplayInstance)
            {
                // In instance mode the prefab field holds an instance id, converted to long.
                var instance_id = _main.prefab.ToLong();
                if (!NpcInstance_Dll.TryGetInstance(instance_id, out inst))
                {
                    GlobalLogger.Error($"{instance_id} is not npc instance");
                    yield break;
                }

                if (!inst)
                {
                    GlobalLogger.Error($"NpcInstance {instance_id} has been Destoryed");
                    yield break;
                }

                RemoveModel();
                // The instance's body object is used when present, otherwise its own GameObject.
                this.model = inst.body ? inst.body : inst.gameObject;
                this.parent.name = model.name;
                _source = gameobject_source.Scene;
                // The original parent is kept so remove_inst can put the object back.
                _sceneParent = this.model.transform.parent;
            }
            else
            {
                var loader = new PrefabLoader();
                RemoveModel();
                // InstantLoad selects Read, otherwise Load; either is stepped once per tick until
                // it ends.
                var e = instantLoad ? loader.Read(_main.prefab): loader.Load(_main.prefab);
                while (e.MoveNext())
                    yield return null;

                // A failed load ends the build with the old model already removed.
                if (!loader.prefab)
                    yield break;

                var model = GameObjectPool.Get(loader.prefab, LifeMode.SceneLife);
                this.model = model;
                _source = gameobject_source.Pool;
                // A pooled prefab may carry NpcInstance_Dll; without one build_npcinfo returns
                // early.
                inst = model.GetComponent<NpcInstance_Dll>();
                this.prefab = loader.prefab;
            }
            GameObjectUtils.SetActive(this.model, true);

            build_variant();
            build_npcinfo(inst);

            _animator = this.model.GetComponentInChildren<Animator>();

            AttachToBone();
            Invoke();

            _renderers.Clear();
            _materials.Clear();
            this.model.GetComponentsInChildren(_renderers);
            foreach (var r in _renderers)
                _materials.AddRange(r.GetMaterials());

            // New renderers take on the current rendering state.
            foreach (var r in _renderers)
                r.enabled = this._rendering;

            _fx = this.model.GetComponent<FxBulletPrefab_Dll>();
            if (_fx)
                _fx.SetActive(_rendering);

            FetchComponent(this.model);

            // Cached shader and animation state is reset so the updates below push everything to
            // the new model.
            _sc.Reset();
            _ac.Reset();

            update_shader();
            update_animator();
            clear_dropdata();

            _process = null;
        }

        void build_variant()
        {
            _skinEffect.Clear();

            // The builder applies the slot's variant to the model and records its effects in
            // _skinEffect, which is played right after.
            new SkinVariantBuilder
            {
                obj = this.model,
                variant = _main.variant,
                effects = this._skinEffect,
            }.Execute();

            _skinEffect.Play();
        }

        void build_npcinfo(NpcInstance_Dll inst)
        {
            if (!inst)
                return;

            var d = entity.data as IAux_NpcData;
            d?.SetNpcInfo(inst);
            this._inst = inst;
            // The instance's init data decides whether the entity's shader collection is maskable.
            entity.shaderCollection.maskable = inst.initData.maskable;
        }

        void clear_dropdata()
        {
            // Only models carrying DropData_Dll have their FbxBone_Dll prefab reference cleared.
            if (!this.model.GetComponent<DropData_Dll>())
                return;

            var fb = this.model.GetComponent<FbxBone_Dll>();
            if (fb)
                fb.prefab = null;
        }

        void remove_inst()
        {
            // The model is cleared and the parent notified before the scene object is restored.
            var inst = this.model;
            this.model = null;
            Invoke();

            if (inst)
            {
                inst.transform.SetParent(_sceneParent);
                _sceneParent = null;
                GameObjectUtils.SetActive(inst, false);
            }
        }

        public override bool IsRendering()
        {
            // False whenever no model exists, whatever the rendering flag says.
            return _rendering && model;
        }

        public override void GetMaterials(List<Material> to)
        {
            if (_materials != null)
                to.AddRange(_materials);
        }

        protected override void RemoveModel()
        {
            ClearReplace();
            this.prefab = null;
            _skinEffect.Clear();
            _materials.Clear();

            if(_animator)
            {
                // The animator speed is reset because the object outlives this renderer.
                _animator.speed = 1.0f;
                _animator = null;
            }

            foreach (var r in _renderers)
            {
                // Renderers switched off by update_render_visible are turned back on, skipping
                // destroyed ones.
                if(r)
                    r.enabled = true;
            }
            _renderers.Clear();

            if (_inst)
            {
                _inst.Release();
                _inst = null;
            }

            // Scene objects are re-parented and deactivated; pooled ones go back through the base
            // class.
            switch (_source)
            {
                case gameobject_source.Scene:
                    remove_inst();
                    break;
                case gameobject_source.Pool:
                    base.RemoveModel();
                    break;
            }
        }

        enum gameobject_source
        {
            Pool,
            Scene,
        }
    }
}
