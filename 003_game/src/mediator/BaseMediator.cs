/*
 * Mediator base class that sets `checkable` to true and is exposed to Lua.
 */
using game.manager;
using pure.stateMachine;
using pure.utils.debug;
using XLua;

namespace game.mediator
{
    [LuaCallCSharp]
    public class BaseMediator: GameMediator
    {
        public override bool checkable => true;
    }
}
