using System;
using pure.lua;
using XLua;

namespace game
{
    namespace ai
    {
        namespace entity
        {
            /// <summary>
            /// These are flags, so one NPC can carry several kinds. For example, Npc|Pet = 1 + 4096
            /// = 4097.
            /// </summary>
            [Flags]
            [LuaNameSpace]
            public enum NpcType
            {
                Npc = 1 << 0,
                Collect = 1 << 1,
                //3 ~ 7 for collect extends like Pick.

                Station = 1 << 7, //驿站

                SystemNpc = 1 << 8, //系统npc, not sceen save. add by search caller or triggered.

                Broken = 1 << 9, //可破坏的

                Trap = 1 << 10, //可点击触发的陷阱

                Robot = 1 << 11, //机器人

                Pet = 1 << 12, //宠物

                /// <summary>
                /// Bits 13 and 14 are unused; Follow sits at bit 15, which is 32768.
                /// </summary>
                Follow = 1 << 15, //会跟踪另一个
            }
        }
    }
}
