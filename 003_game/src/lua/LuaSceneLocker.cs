/*
 * Lets scripts lock player input by registering a script table as a scene locker, and later remove
 * the lock with the same table. Lockers are tracked in a static map keyed by the table's hash
 * code, so adding the same table twice registers only once. Removing a table that was never added
 * does nothing. The map is emptied when the entity manager clears.
 */
using game.ai.entity;
using game.manager;
using game.scene;
using System.Collections.Generic;
using XLua;

namespace game.lua
{
    public class LuaSceneLocker : IControlBlocker
    {
        static readonly Dictionary<int, IControlBlocker> s_locker;
        SceneSpecialMode _mode;
        SceneSpecialMode IControlBlocker.sceneMode => _mode;
        static LuaSceneLocker()
        {
            s_locker = new Dictionary<int, IControlBlocker>();
            EntityManager.ClearCallback += s_locker.Clear;
        }
        public static void Add(LuaTable tb)
        {
            var obj = new LuaSceneLocker(tb);
            // The key is the LuaTable's hash code, so Remove must receive the same table that was
            // passed to Add.
            var hash = tb.GetHashCode();
            if (!s_locker.ContainsKey(hash))
            {
                s_locker.Add(hash, obj);
                SceneManager.AddLocker(obj);
            }
        }

        public static void Remove(LuaTable tb)
        {
            var hash = tb.GetHashCode();
            if (s_locker.TryGetValue(hash, out var i))
            {
                SceneManager.RemoveLocker(i);
                s_locker.Remove(hash);
            }
        }
        
        private LuaSceneLocker(LuaTable tb)
        {
            // Reads an int "mode" from the table; a missing field defaults to IOLock.
            if (tb.TryGet<string, int>("mode", out var val))
                _mode = (SceneSpecialMode)val;
            else _mode = SceneSpecialMode.IOLock;
        }
    }
}
