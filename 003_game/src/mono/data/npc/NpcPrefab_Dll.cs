/*
 * A serializable pairing of a long component GUID with an asset pointer to an NPC prefab
 * GameObject.
 */
using UnityEngine;
using pure.assetdb;
using pure.refactor;

namespace game.mono.data.npc
{
    public abstract class NpcPrefab_Dll : MonoBehaviour
    {
        [ComponentGUID]
        public long id;
        
        [AssetPtr(typeof(GameObject) , "Npc Prefab" )]
        public AssetPtr prefab = new AssetPtr();
    }
}
