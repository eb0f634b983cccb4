/*
 * A tutor register for a data pane. GetFocus calls a configured Lua function with the arrow
 * argument to get an item index, then returns that pane item's interactive object. A missing
 * script or function logs an error and returns null, and a null item also yields null.
 */
using game.ui;
using pure.lua;
using pure.refactor;
using pure.ui;
using pure.utils.debug;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.tutor
{
    [RequireComponent(typeof(IDataPane))]
    public abstract class TutorRegPane_Dll : TutorRegister
    { 
        [TypeLimite(typeof(UICore),typeof(IDataPane))]
        public Component target;
        public LuaScript script;
        public override UIBehaviour GetFocus(object arg)
        {
            if (script == null)
            {
                GlobalLogger.Error($"{this} setting lost");
                return null;
            }
            if (!script.TryGet(out var l, out var f))
            {
                GlobalLogger.Error($"function: {script.lua}.{script.funcName} {this} setting lost");
                return null;
            }
            // The Lua table goes in as the first argument, followed by the arrow argument.
            var node = f.Func<LuaTable, object, int>(l, arg);
            var item = ((IDataPane)target).GetItemAt(node);
            return item?.GetInteractiveObject();
        }


        public override TutorRegisterType registerType => TutorRegisterType.Pane;
    }
}
