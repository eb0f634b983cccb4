/*
 * Attaches a foot-effect renderer entry, built from prefab and duration, to each model entity
 * while it stays inside the invoker's area. Each entity id holds one reference, taken with Use on
 * entering and given back with Release on leaving; OnDisable unsubscribes and releases every
 * reference still held.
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
    public abstract class AreaFootEffect_Dll : MonoBehaviour
    {
        public GameObject prefab;

        [Range(0.5f, 100)] public float duration = 2;

        public EventAreaInvoke_Dll invoker;

        Dictionary<long, IRefCounter> _renders = new Dictionary<long, IRefCounter>();

        protected void OnEnable()
        {
            // Falls back to a sibling invoker when none is assigned; with neither, no events
            // arrive.
            invoker = invoker ?? GetComponent<EventAreaInvoke_Dll>();
            if (invoker)
                invoker.AddListener(on_invoke);
        }

        private void on_invoke(IMovable en, bool enter)
        {
            if (!(en is IModelEntity m)) return;
            if (enter)
            {
                // A repeated enter for the same id adds nothing, so each id holds exactly one
                // reference.
                if (!_renders.ContainsKey(m.id))
                {
                    var refs = (m.GetAttach<Aux_FootEffectRenderer>() ?? m.Attach(new Aux_FootEffectRenderer()))
                        .Add(prefab, duration);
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
