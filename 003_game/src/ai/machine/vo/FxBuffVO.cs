using pure.lua;
using XLua;
namespace game.ai.machine.vo
{
    [XLua.LuaCallCSharp]
    [GCOptimize]
	public struct FxBuffVO
	{
		/// <summary>
		/// A value struct passed to Lua through GCOptimize. The entity ids are long, while buffId
		/// is an int.
		/// </summary>
		public long hostId;		//施放buf的宿主Id
		public long targetId;	//接收buff的目标Id
		public int buffId;		//buff id
		public float duration;	//buff持续时间
		public int maxOverlay;	//buff最大叠加
    }
}
