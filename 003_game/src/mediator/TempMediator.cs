/*
 * Lua-visible GameMediator subclass that adds no members of its own.
 */
using XLua;

namespace game.mediator
{
  [LuaCallCSharp]
  public class TempMediator: GameMediator
  {
  }
}
