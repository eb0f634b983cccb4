/*
 * Serialized dialog tree that also serves as an auxiliary with empty hooks.
 */
using game.ai.dialog;
using pure.database.tree;
using pure.stateMachine;
using XLua;
namespace game.mono.ai
{
    public abstract class NpcDialogData_Dll : TreeData_Dll<DialogRoot>, IAuxiliary
    {
        private LuaTable _table;

        void IAuxiliary.SetEntity(IEntity entity)
        {
        }

        void IAuxiliary.Enter()
        {
        }

        void IAuxiliary.Exit()
        {
        }
        
        public LuaTable GetData()
        {
            // Converted to a Lua table on the first call and reused afterwards.
            return _table ?? (_table = GetControl().ToLua());
        }
    }
}
