/*
 * Gives each model entity inside the invoker's area a scratch-renderer entry from prefab, reusing
 * the entity's Aux_ScratchRenderer or attaching a new one. Entering takes one reference per entity
 * id and leaving releases it; OnDisable unsubscribes first, then releases every reference still
 * held and clears the map.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.physic;
using game.ai.entity.foot;
using game.mono.data;
using pure.assetdb;
using UnityEngine;

namespace game.mono.area
{
    public abstract class AreaFootScracth_Dll : MonoBehaviour
    {
        public GameObject prefab;
        public EventAreaInvoke_Dll invoker;

        Dictionary<long, IRefCounter> _renders = new Dictionary<long, IRefCounter>();

        protected void OnEnable()
        {
            invoker = invoker ?? GetComponent<EventAreaInvoke_Dll>();
            if (invoker)
                invoker.AddListener(on_invoke);
        }

        private void on_invoke(IMovable en, bool enter)
        {
            if (!(en is IModelEntity m)) return;
            if (enter)
            {
                // Without this guard a second enter would take another reference, which the single
                // release on exit would leave behind.
                if (!_renders.ContainsKey(m.id))
                {
                    var refs = (m.GetAttach<Aux_ScratchRenderer>() ?? m.Attach(new Aux_ScratchRenderer()))
                        .Add(prefab);
                    refs.Use();
                    _renders.Add(m.id, refs);
                }
            }
            else
            {
                if (_renders.TryGetValue(m.id, out var refs))
                {
                    refs.Release();
                    _renders.Remove(m.id);
                }
            }
        }

        protected void OnDisable()
        {
            if (invoker)
                invoker.RemoveListener(on_invoke);

            foreach (var refs in _renders.Values)
            {
                refs.Release();
            }

            _renders.Clear();
        }
    }
}
