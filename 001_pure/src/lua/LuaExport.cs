/*
 * Defines an export attribute whose inherit flag defaults to true, a namespace attribute whose
 * keyName defaults to empty, and an XLua logger that passes each log, warning and error to
 * GlobalLogger with true as its first argument.
 */
using System;
using pure.utils.debug;

namespace pure.lua
{
/// <summary>
/// 关联类型
/// </summary>
[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Class, Inherited = false)]
public class LuaExportAttribute : Attribute
{
	public bool inherit
	{
		get;
		private set;
	}

	public LuaExportAttribute() : this(true)
	{
	}

	public LuaExportAttribute(bool inheritVal)
	{
		inherit = inheritVal;
	}
}

public class LuaNameSpaceAttribute : Attribute
{
	public string keyName
	{
		get;
		private set;
	}

	public LuaNameSpaceAttribute() : this(string.Empty)
	{
	}

	public LuaNameSpaceAttribute(string name)
	{
		keyName = name;
	}
}

/// <summary>
/// lua日志
/// </summary>
public class LuaLogger : XLua.ILuaLogger
{
	public void Log(string msg)
	{
		GlobalLogger.Log(true, msg);
	}

	public void LogWarning(string msg)
	{
		GlobalLogger.Warn(true, msg);
	}

	public void LogError(string msg)
	{
		GlobalLogger.Error(true, msg);
	}
}
}
