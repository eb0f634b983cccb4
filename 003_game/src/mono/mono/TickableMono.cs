/*
 * Base for components ticked by the nearest SceneTicker_Dll on their own object or a parent. They
 * register on enable and unregister on disable, and do nothing per tick unless Tick is overridden.
 */
using pure.scene;
using pure.ticker;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class TickableMono : MonoBehaviour, ITicker
    {
        private SimpleTicker_Dll _manager;

        protected virtual void OnEnable()
        {
            AddToManager();
        }

        public virtual void Tick(double now)
        {
        }

        protected virtual void OnDisable()
        {
            RemoveFromManager();
        }

        protected void AddToManager()
        {
            if (!_manager)
            {
                _manager = GetComponentInParent<SceneTicker_Dll>();
            }

            if (_manager)
            {
                _manager.Add(this);
            }
        }

        protected void RemoveFromManager()
        {
            if (_manager)
            {
                _manager.Remove(this);
            }

            // The cached ticker is dropped, so a re-enable looks it up again and picks up a new
            // parent after reparenting.
            _manager = null;
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
