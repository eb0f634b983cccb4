/*
 * Lua-visible bundle of inputs for one damage calculation: mode codes, attack angle, hit counts
 * for this hit and for the whole skill, effect index, shield, push distance, and whether the
 * target is in the air.
 */
using game;
using pure.lua;
using XLua;

namespace game.ai.machine.vo
{
    [LuaCallCSharp]
    [GCOptimize]
    public struct DamageCalc
    {
        public int moveIndex;

        //攻击数据
        public int scope;

        public int elementMode;

        public int rangeMode;

        public int ceoffMode;

        public int weaponMode;

        public float attackAngle;

        public int hitQty; //击中的

        public int totalHitQty; //施放该技能的总击中数

        public int fxIndex;

        public int shield;

        public float pushDistance;

        public bool targetOnAir;
    }
}
