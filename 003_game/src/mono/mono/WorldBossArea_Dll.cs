/*
 * Keeps a static list of enabled boss areas that have an EventArea_Dll, either assigned or found
 * on the same object, and picks one at random for a boss npc id. Areas join on enable, leave on
 * disable, and the list empties whenever EntityManager clears.
 */
using System.Collections.Generic;
using game.manager;
using game.mono.area;
using pure.ticker;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class WorldBossArea_Dll : MonoBehaviour
    {
        private static readonly List<WorldBossArea_Dll> areaList = new List<WorldBossArea_Dll>();
        private static readonly List<WorldBossArea_Dll> h_list = new List<WorldBossArea_Dll>();

        static WorldBossArea_Dll()
        {
            EntityManager.ClearCallback -= areaList.Clear;
            EntityManager.ClearCallback += areaList.Clear;
        }

        /// <summary>
        /// Collects every area whose bossList contains npcId into the shared scratch list, then
        /// picks one uniformly. Next's upper bound is exclusive, so with 3 matches idx is 0, 1 or
        /// 2. The scratch list is cleared before and after, so it holds nothing between calls.
        /// </summary>
        public static bool TryGetArea(int npcId, out WorldBossArea_Dll area)
        {
            h_list.Clear();
            for (int i = 0; i < areaList.Count; i++)
            {
                var dll = areaList[i];
                if (dll.support_npc(npcId))
                {
                    h_list.Add(dll);
                }
            }

            if (h_list.Count > 0)
            {
                int idx = GameTicker.systemRandom.Next(0, h_list.Count);
                area = h_list[idx];
                h_list.Clear();
                return true;
            }

            area = null;
            return false;
        }

        public EventArea_Dll area;
        public int[] bossList = {};

        protected void OnEnable()
        {
            if (!area)
            {
                area = GetComponent<EventArea_Dll>();
            }

            if (area)
            {
                areaList.Add(this);
            }
        }

        private bool support_npc(int npcId)
        {
            if (!area)
            {
                return false;
            }

            for (int i = 0; i < bossList.Length; i++)
            {
                if (bossList[i] == npcId)
                {
                    return true;
                }
            }

            return false;
        }

        protected void OnDisable()
        {
            areaList.Remove(this);
        }
    }
}
