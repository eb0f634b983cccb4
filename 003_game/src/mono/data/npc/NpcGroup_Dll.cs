/*
 * Keeps a static registry of NPC groups keyed by groupKey, which EntityManager's ClearCallback
 * empties. OnSceneStart registers a group only if it has a key and NPCs and the key is free, and
 * OnDestroy unregisters it only if it still owns the key. location returns the center transform's
 * position, or else the average position of the members' bodies.
 */
using System.Collections.Generic;
using UnityEngine;

using game.mono.mono;
using game.ui;

using pure.refactor;
using pure.utils.debug;

namespace game.mono.data.npc
{
    public abstract class NpcGroup_Dll : AwakableMono
    {
        private static readonly Dictionary<string , NpcGroup_Dll> groups = new Dictionary<string, NpcGroup_Dll>();

        static NpcGroup_Dll()
        {
            // Removing before adding keeps groups.Clear subscribed at most once.
            game.manager.EntityManager.ClearCallback -= groups.Clear;
            game.manager.EntityManager.ClearCallback += groups.Clear;
        }

        public static bool TryGet(string id, out NpcGroup_Dll group)
        {
            return groups.TryGetValue(id, out group);
        }
        
        [PropertyDescriptor("引导方向范围")]
        public MapGuideRange_Dll guideRange;

        [PropertyDescriptor("Npc 组别键值")] 
        public string groupKey = string.Empty;

        [PropertyDescriptor("中心位置")] 
        public Transform center;

        public NpcInstance_Dll[] npcs;

        /// <summary>
        /// Example: with no center and two bodies at (0,0,0) and (2,0,4), the result is (1,0,2).
        /// Null members and members without a body are skipped. When none are left, the result is
        /// Vector3.zero.
        /// </summary>
        public Vector3 location
        {
            get
            {
                if (center) return center.position;

                var cnews = Vector3.zero;
                var cnt = 0;
                for (int i = 0; i < npcs.Length; i++)
                {
                    if (!npcs[i]) continue;
                    var npc = npcs[i].body;
                    if (!npc) continue;

                    cnews += npc.transform.position;
                    cnt++;
                }

                if (cnt == 0) return Vector3.zero;

                return cnews * (1.0f / cnt);
            }
        }

        /// <summary>
        /// Each failed check logs an error and skips registration. For a duplicate key, the group
        /// that registered first keeps the key.
        /// </summary>
        public override void OnSceneStart()
        {
            if (string.IsNullOrEmpty(groupKey))
            {
                GlobalLogger.Error($"{name} 的groupKey 为空");
                return;
            }

            if (npcs.Length == 0)
            {
                GlobalLogger.Error($"{name} 的 npc  为空");
                return;
            }

            if (groups.ContainsKey(groupKey))
            {
                GlobalLogger.Error($"npcgroupd key conflict {groupKey}");
                return;
            }
            
            groups.Add(groupKey, this);
        }

        protected void OnDestroy()
        {
            // The owner check stops a rejected duplicate from removing the original group when the
            // duplicate is destroyed.
            if (groups.TryGetValue(groupKey, out var owner) && ReferenceEquals(owner, this))
                groups.Remove(groupKey);
        }
    }
}
