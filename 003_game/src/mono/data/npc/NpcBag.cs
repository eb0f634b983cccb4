/*
 * Defines an NPC's loot bag: a list of items and a list of costs, each an NpcItem with a type, id,
 * prefab, value and group count. canDrop and isEmpty summarise the item list.
 */
using System;
using UnityEngine;

using XLua;
using pure.refactor;

namespace game.mono.data.npc
{
    [Serializable]
    [LuaCallCSharp]
    public class NpcItem
    {
        // type of 0 refer to asset , otherwise means property
        
        [EnumDescriptor]
        public NpcItemType type;
        public int id;
        public GameObject prefab;
        /// <summary>
        /// Exposes the enum as a plain int. The class is marked LuaCallCSharp, so Lua reads it as a
        /// number.
        /// </summary>
        public int itemType => (int)type;
        public int value = 1;
        public int numGroup = 1;
    }
    
    [Serializable]
    public class NpcBag
    {
        /// <summary>
        /// True only when every item has a prefab and none is a Property. An empty item array
        /// returns true, because the loop never runs.
        /// </summary>
        public bool canDrop
        {
            get
            {
                foreach (var item in items)
                {
                    if (!item.prefab) return false;
                    if (item.type == NpcItemType.Property) return false;
                }

                return true;
            }
        }
        
        /// <summary>
        /// A null array and a zero-length array both count as empty.
        /// </summary>
        public bool isEmpty => items == null || items.Length == 0;

        public int langKey = -1;
        public int lootId = 0;
        
        public NpcItem[] items = new NpcItem[0];
        // 花费
        public NpcItem[] cost = new NpcItem[0];
    }
}
