/*
 * Lets Lua scripts close the Unity application through a static call.
 */
using pure.lua;
using UnityEngine;
using XLua;

namespace pure.record
{
	/// <summary>
	///     游戏总管理器
	/// </summary>
	[LuaCallCSharp]
	[LuaNameSpace]
	public class RecordManager
	{
		[LuaNameSpace]
		public static void Quit()
		{
			Application.Quit();
		}
	}
}
