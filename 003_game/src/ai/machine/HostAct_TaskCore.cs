/*
 * Base class for task actions that notify Lua scripts when a task begins or ends. Subclasses call
 * CallLuaEnter and CallLuaExit. Each looks up the named function in luaFile and passes it the task
 * type as an integer.
 */
using XLua;
using pure.lua;
using pure.stateMachine.machine;
using pure.database.tree;
using pure.behavior;
namespace game.ai.machine
{
    public abstract class HostAct_TaskCore : CpxAction
    {
        #region types

        /// <summary>
        /// Seals Clean so that every task context releases its state through on_clean.
        /// </summary>
        protected abstract class TaskContext : RpxContext
        {
            #region methods

            #region init

            protected override sealed void Clean()
            {
                on_clean();
            }

            #endregion

            protected abstract void on_clean();

            #endregion
        }

        #endregion

        #region fields

        #region inputFields

        #region dataFields

        public string luaFile;
        public string luaEnter;
        public string luaExit;
        #endregion
        #endregion
        #endregion

        #region methods

        
        protected void CallLuaEnter(HostTask task)
        {
            if (LuaManager.TryGetValue(luaFile, luaEnter, out LuaFunction func)
                        && func != null)
            {
                // A null task is sent as -1; when the script function is missing, no call is made.
                int taskType = task != null ? (int) task.type : -1;
                func.Action(taskType);
            }
        }
        protected void CallLuaExit(HostTask task)
        {
            if (LuaManager.TryGetValue(luaFile, luaExit, out LuaFunction func)
                            && func != null)
            {
                int taskType = task != null ? (int) task.type : -1;
                func.Action(taskType);
            }
        }

        #endregion
    }
}
