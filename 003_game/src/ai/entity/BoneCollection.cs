/*
 * Caches world-space snapshots of a model's bones, keyed by a hash of each bone name. Update
 * rebuilds every snapshot from the current transforms and remembers each bone's index in the list;
 * Select and Replace use that index to reach the bone object itself. Unknown or empty names
 * resolve to the main slot through GetSlot.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using pure.database.kv;
using pure.scene.asset;
using pure.utils.mathTools;
using UnityEngine;
namespace game.ai.entity
{
    public struct BoneSlot
    {
        public Vector3 position;
        public Quaternion rotate;
        public Vector3 offset;
        public Vector3 scale;
        internal int listPostition;

        /// <summary>
        /// Snapshot taken at construction: rotate applies the bone's Euler offset to the world
        /// rotation, scale multiplies the bone's scale by the transform's lossy scale, and offset
        /// is the bone's local position rotated and then scaled. For example, identity rotation,
        /// scale (1,1,1), lossy scale (2,2,2) and position (0,1,0) give offset (0,2,0).
        /// </summary>
        internal BoneSlot(FbxBone_Dll bone, int idx)
        {
            var trans = bone.transform;
            position = bone.transform.position;
            rotate = trans.rotation * Quaternion.Euler(bone.rotate);
            scale = Vector3.Scale(bone.scale, trans.lossyScale);
            offset = Vector3.Scale(rotate * bone.position, scale);
            listPostition = idx;
        }
    }
    
    public class BoneCollection : IDisposable, IBoneCollection
    {
        private IList<FbxBone_Dll> _bones;
        private readonly HashMap<int, BoneSlot> _hash = new HashMap<int, BoneSlot>();
        public BoneSlot main;
        private bool _disposed;
        
        public void Update(IList<FbxBone_Dll> list)
        {
            // A different list object drops all old slots; the same list keeps them and only
            // refreshes them.
            if (!Equals(_bones, list))
            {
                _bones = list;
                _hash.Clear();
            }
            if (list == null)
            {
                return;
            }

            for (var i = 0; i < list.Count; ++i)
            {
                var it = list[i];
                if (!it)
                {
                    continue;
                }
                // Two bones with the same name share a key, so the later index wins.
                var key = bone_hash(it.name);
                _hash[key] = new BoneSlot(it, i);
            }
        }

        private static int bone_hash(string str)
        {
            // Empty names map to 0, which GetSlot treats as the main slot.
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            return GUID.GetHashCode(str);
        }
        
        public BoneSlot GetSlot(string bone)
        {
            return GetSlot(bone_hash(bone));
        }

        public BoneSlot GetSlot(int bone)
        {
            if (bone == 0)
            {
                return main;
            }
            // Unknown hashes also fall back to main; TryGet tells a missing bone apart.
            return _hash.TryGet(bone, out var v) ? v : main;
        }

        public bool TryGet(int bone, out BoneSlot s)
        {
            return _hash.TryGet(bone, out s);
        }
        
        public FbxBone_Dll Select(string bone)
        {
            return Select(bone_hash(bone));
        }

        public void Replace(int bone, FbxBone_Dll b)
        {
            if (_bones == null)
            {
                return;
            }
            if (!_hash.TryGet(bone, out var r))
            {
                return;
            }

            if (r.listPostition < 0 || r.listPostition >= _bones.Count)
            {
                return;
            }

            r = new BoneSlot(b, r.listPostition);
            _hash[bone] = r;
            // Writes into the list passed to Update, so the holder of that list sees the new bone
            // too.
            _bones[r.listPostition] = b;
        }
        
        [PublicAPI]
        public FbxBone_Dll Select(int bone)
        {
            if (_bones == null)
            {
                return null;
            }
            if (!_hash.TryGet(bone, out var r))
            {
                return null;
            }

            var idx = r.listPostition;
            if (idx < 0)
            {
                return null;
            }

            if (idx >= _bones.Count)
            {
                return null;
            }

            return _bones[idx];
        }

        private void do_dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
        }

        ~BoneCollection()
        {
            do_dispose();
        }

        public void Dispose()
        {
            do_dispose();
            GC.SuppressFinalize(this);
        }
    }
}
