/*
 * Fight outcome passed to Lua through XLua, holding a bit-flag code and a stun speed; the flag
 * properties and ToString are blacklisted from Lua.
 */
using pure.lua;
using XLua;

namespace game.ai.machine.vo
{
    [LuaCallCSharp]
    [GCOptimize]
    [LuaNameSpace]
    public struct FightResult
    {
        public int code;
        public float stunSpeed;
        public FightResult(int c, float speed = 1f)
        {
            code = c;
            stunSpeed = speed;
        }
        /// <summary>
        /// Each flag tests one bit of code; e.g. code 0x11 means the target died and the hit was
        /// critical.
        /// </summary>
        [BlackList]
        public bool isTargetDead => (code & 0x01) != 0;
        [BlackList]
        public bool isHostDead => (code & 0x02) != 0;
        [BlackList]
        public bool isDodge => (code & 0x04) != 0;
        [BlackList]
        public bool isDoubleHit => (code & 0x08) != 0;
        [BlackList]
        public bool isCritical => (code & 0x10) != 0;
        [BlackList]
        public override string ToString()
        {
            return $"FR(code:{code},stun:{stunSpeed})";
        }
    }
}
