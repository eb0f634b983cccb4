/*
 * Provides clip descriptions for AnimatorManager. AnimClipPool_Dll is an asset list looked up by
 * animKey, and AnimStateLoadClip_Dll passes its own inspector settings to AnimatorManager.Add each
 * time its state is entered. Both expose name, key, file and follow-up assets through
 * IAnimClipInfo.
 */
using System.Collections.Generic;
using game.asset;
using pure.assetdb;
using pure.refactor;
using UnityEngine;

namespace game.mono.animator
{

    public abstract class AnimClipPool_Dll : ScriptableObject
    {
        [System.Serializable]
        public class Clip : IAnimClipInfo
        {
            public string name;
            public int animKey;
            public AssetPtr asset;
            public AssetPtr[] follows;

            string IAnimClipInfo.GetClipName()
            {
                return name;
            }
            int IAnimClipInfo.GetAnimKey()
            {
                return animKey;
            }
            string IAnimClipInfo.GetFile() { return asset.file; }
            IList<AssetPtr> IAnimClipInfo.GetFollows() { return follows; }
        }
        public Clip[] clips = new Clip[0];
        private Dictionary<int, Clip> _pool;

        /// <summary>
        /// The key lookup is built once, on the first TryGet, so later edits to clips are not seen.
        /// Duplicate animKey values make Dictionary.Add throw.
        /// </summary>
        private void build()
        {
            if (_pool != null) return;
            _pool = new Dictionary<int, Clip>(clips.Length);
            for (int i = 0; i < clips.Length; i++)
            {
                _pool.Add(clips[i].animKey, clips[i]);
            }
        }

        public bool TryGet(int key, out IAnimClipInfo state)
        {
            build();
            if (_pool.TryGetValue(key, out var ret))
            {
                state = ret;
                return true;
            }
            // state is null whenever the key is absent.
            state = null;
            return false;
        }
    }

    public abstract class AnimStateLoadClip_Dll : StateMachineBehaviour
    {
        public string clipName;
        public int animKey;
        [AssetPtr(typeof(AnimationClip))] public AssetPtr asset = new AssetPtr();
        public AssetPtr[] follows;
        private Info _info;
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Only animators running an AnimatorOverrideController are handled.
            if (!(animator.runtimeAnimatorController as AnimatorOverrideController)) return;
            // The Info snapshot is taken on the first enter, so later inspector changes are
            // ignored for this behaviour instance.
            if (_info == null)
            {
                _info = new Info { name = clipName, animKey = animKey, file = asset.file, follows = follows};
            }
            AnimatorManager.Add(animator, _info);
        }

        /// <summary>
        /// Holds a copy of the behaviour's fields from the moment it was created.
        /// </summary>
        class Info : IAnimClipInfo
        {
            internal string name;
            internal int animKey;
            internal string file;
            internal AssetPtr[] follows;

            string IAnimClipInfo.GetClipName()
            {
                return name;
            }
            string IAnimClipInfo.GetFile() { return file; }
            int IAnimClipInfo.GetAnimKey()
            {
                return animKey;
            }

            IList<AssetPtr> IAnimClipInfo.GetFollows()
            {
                return follows;
            }
        }
        
    }
}
