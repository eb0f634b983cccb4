/*
 * Renderer for a single GameObject model. Construction sets the model and transform, collects
 * every renderer's materials and sets the mouse highlight color to black. After Enter it listens
 * to the entity's mouse events and, on hover, sets the highlight to the outline color for the
 * entity's type and relation. Each tick it pushes occlusion, animator and shader state from the
 * entity's collections onto those materials. OnExit unsubscribes, returns the model only when
 * clearObjectAsDisposed is set, and releases the material list.
 */
using System.Collections;
using System.Collections.Generic;
using game.manager;
using pure.assetdb;
using pure.ticker;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.utils.input;
using pure.utils.material;
using pure.scene.asset;
using pure.utils;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine;
using XLua;

namespace game.ai.entity
{
    public sealed class SingleRenderer : RendererCore
    {
        private RecycleList<Material> _materials       = new RecycleList<Material>();
        public  bool                  clearObjectAsDisposed;
        private IList<Renderer>       _renderer;
        private Animator              _animator;
        private readonly AnimCollection.Collection _ac = new AnimCollection.Collection();
        private readonly ShaderCollection.Collection _sc = new ShaderCollection.Collection();
        private          bool                      _occlusing = true;

        public SingleRenderer(GameObject o) : this(o, o.GetComponent<Animator>())
        {
        }

        public SingleRenderer(GameObject o, Animator animator)
        {
            model     = o;
            _animator = animator;
            // transform is set after model so the cached position and rotation come from this
            // model.
            transform = model.transform;
            OnModelChanged();
            _renderer = GetComponentsInChildren<Renderer>();
            for (var i = 0; i < _renderer.Count; i++)
            {
                // In Unity, Renderer.materials yields this renderer's own material instances, so
                // later shader changes stay on this model.
                _materials.AddRange(_renderer[i].materials);
            }
            _renderer.SetColor(ShaderProperty.MouseColor, Color.black);
        }

        public override void GetMaterials(List<Material> to) => to.AddRange(_materials);


        protected override void OnEnter()
        {
            entity.mouseEvent.AddListener(mouse_handler);
        }

        private void mouse_handler(TouchEventType t)
        {
            switch (t)
            {
                case TouchEventType.Over:
                    set_mouseover(true);
                    break;
                case TouchEventType.Out:
                    set_mouseover(false);
                    break;
            }
        }

        private void set_mouseover(bool over)
        {
            // With no outline entry for the entity's type and relation, the highlight stays black.
            if (EntityManager.TryGetOutline(entity.entityType, entity.relation, out var o))
            {
                _renderer.SetColor(ShaderProperty.MouseColor, over ? o.color : Color.black);
                return;
            }
            _renderer.SetColor(ShaderProperty.MouseColor, Color.black);
        }
        protected override void OnTick()
        {
            // Occlusion is written to the materials only when the entity's value changes.
            if (_occlusing != entity.shaderCollection.main.occlusion)
            {
                _occlusing = entity.shaderCollection.main.occlusion;
                MaterialUtils.SetOcclusion(_materials, _occlusing);
            }
            _ac.Update(_animator, entity.animCollection.main);
            _sc.Update(_materials, _renderer, entity.shaderCollection.main);
        }

        protected override void OnExit()
        {
            entity.mouseEvent.RemoveListener(mouse_handler);
            // The model is returned to its source only when this renderer is set to clear it on
            // dispose.
            if (clearObjectAsDisposed && model) model.Back();
            _materials?.Dispose();
            _materials = null;
            _animator  = null;
        }
    }
}
