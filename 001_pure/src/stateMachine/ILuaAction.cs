/*
 * Action interface that Lua implements and C# calls, with enter, update and exit hooks. Dispose is
 * blacklisted from Lua.
 */
using XLua;

namespace pure.stateMachine
{
    [CSharpCallLua]
    public interface ILuaAction
    {
        int onEnter(object ctx, object data);
        int onUpdate(object ctx, double now);
        void onExit(object ctx);

        [BlackList]
        void Dispose();
    }
}
