/*
 * An event that carries a TouchInfo and inherits SimpleEvent's add, remove, invoke and clear
 * behavior unchanged.
 */
using pure.utils.events;
using UnityEngine.EventSystems;
using XLua;
using pure.lua;

namespace pure.utils.input
{
	public class TouchEvent: SimpleEvent<TouchInfo>
	{
	}
}
