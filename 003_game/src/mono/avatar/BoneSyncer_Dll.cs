/*
 * When a bone collection syncs this component, each listed GameObject is snapped to its bone's
 * world position and rotation, looked up by boneHash.
 */
using game.ai.entity;
using UnityEngine;

namespace game.mono.avatar
{
    public abstract class BoneSyncer_Dll : MonoBehaviour, IBoneLinker
    {
        [System.Serializable]
        public struct SyncUnit
        {
            public GameObject go;
            public string bone;
            public int boneHash;
        }


        void IBoneLinker.Sync(IBoneCollection bc)
        {
            foreach (var pair in units)
            {
                if (!pair.go) continue;
                // Units whose object is unset or destroyed, or whose hash the collection lacks,
                // are left where they are.
                if (!bc.TryGet(pair.boneHash, out var bs)) continue;
                var trans = pair.go.transform;
                trans.position = bs.position;
                trans.rotation = bs.rotate;
            }
        }

        public SyncUnit[] units = new SyncUnit[0];
    }
}
