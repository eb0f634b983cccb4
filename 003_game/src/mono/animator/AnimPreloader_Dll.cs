/*
 * Loads an animation clip from a pool into an animator on request and returns the task from
 * AnimatorManager.Add. Each key is attempted at most once per component, and null is returned on
 * missing setup, repeated keys or unknown keys.
 */
using System.Collections.Generic;
using game.asset;
using pure.assetdb;
using pure.utils.debug;
using pure.utils.task;
using UnityEngine;

namespace game.mono.animator
{
    public abstract class AnimPreloader_Dll : MonoBehaviour
    {
        public AnimClipPool_Dll pool;
        public Animator animator;
        private HashSet<int> _loaded = new HashSet<int>();
        public ICoTask Preload(int key)
        {
            if (!pool)
            {
                GlobalLogger.Error($"{this} AnimClipPool lost", gameObject);
                return null;
            }
            if (!this.animator)
            {
                GlobalLogger.Error($"{this} Animator lost", gameObject);
                return null;
            }
            // Preloading proceeds only when the animator runs an AnimatorOverrideController;
            // otherwise an error is logged.
            if (!(this.animator.runtimeAnimatorController is AnimatorOverrideController))
            {
                GlobalLogger.Error($"{this} Animator.runtimeController is not AnimatorOverrideController", gameObject);
                return null;
            }
            if (_loaded.Contains(key))
                return null;
            // The key is recorded before the pool lookup, so a key missing from the pool is not
            // retried either.
            _loaded.Add(key);
            if (!pool.TryGet(key, out var anim))
                return null;
            _loaded.Add(key);
            return AnimatorManager.Add(this.animator, anim);
        }
    }
}
