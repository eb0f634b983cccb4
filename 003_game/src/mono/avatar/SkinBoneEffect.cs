/*
 * Binds effect prefabs to skeleton bones by bone name. Bones are registered first, and effects
 * attach only to names already registered. Play then sets each bone's prefab from its effect,
 * while Stop and Clear reset the prefabs.
 */
using System.Collections.Generic;
using pure.scene.asset;
using UnityEngine;

namespace game.mono.avatar
{
    public class SkinBoneEffect
    {
        private Dictionary<string, BindEffect> _binds = new Dictionary<string, BindEffect>();

        /// <summary>
        /// A different bone under an existing name replaces it after the old bone's prefab is
        /// cleared.
        /// </summary>
        public void Add(FbxBone_Dll bone)
        {
            if (_binds.TryGetValue(bone.name, out var eff))
            {
                if (eff.bone == bone) return;
                if (eff.bone) eff.bone.prefab = null;
                eff.bone = bone;
                return;
            }

            _binds.Add(bone.name, new BindEffect { bone = bone });
        }

        public void Add(SkinEffect effect)
        {
            // Effects for unregistered bone names are ignored; a later effect for the same bone
            // overwrites the earlier one.
            if (!_binds.TryGetValue(effect.bone, out var eff)) return;
            eff.effect = effect;
        }

        public void Clear()
        {
            foreach (var bind in _binds.Values)
            {
                if (bind.bone) bind.bone.prefab = null;
            }

            _binds.Clear();
        }

        /// <summary>
        /// Keeps the bone bindings but drops effects, so Play afterwards clears prefabs until
        /// effects are added again.
        /// </summary>
        public void Stop()
        {
            foreach (var bind in _binds.Values)
            {
                if (bind.bone) bind.bone.prefab = null;

                bind.effect = null;
            }
        }

        public void Play()
        {
            foreach (var bind in _binds.Values)
            {
                var bone = bind.bone;
                if (bone) bone.prefab = bind.effect != null ? bind.effect.prefab : null;
            }
        }

        /// <summary>
        /// A class, so the entry returned by TryGetValue can be changed in place.
        /// </summary>
        private class BindEffect
        {
            public FbxBone_Dll bone;
            public SkinEffect  effect;
        }
    }
}
