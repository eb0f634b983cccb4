/*
 * Gives an entity timed property values read from Lua. The constructor fills a pooled int-to-float
 * map from a Lua array, the buff adds itself to the entity's property collection on entry so that
 * lookups can reach TryGet, and on exit it unregisters and returns the map to the pool.
 */
using XLua;
using game.ai.entity;
using pure.stateMachine;
using pure.database.kv;

namespace game.ai.auxliliary
{
    public class AuxBuff_Properites : TimeoutAuxiliary, IAuxBuff
    {
        public long buffId { get; }
        private HashMap<int, float> _map = HashMap<int, float>.Get();

        public AuxBuff_Properites(long id, LuaTable tb,double due) : base(due)
        {
            buffId = id;
            // Lua arrays are 1-based. Null entries are skipped, and a repeated key keeps the last
            // value.
            for (int i = 1; i <= tb.Length; i++)
            {
                var o = tb.Get<int, LuaTable>(i);
                if (o == null) { continue; }
                var key = o.Get<string, int>("key");
                var val = o.Get<string, float>("value");
                _map[key] = val;
            }
        }

        public bool TryGet(int key, out float val)
        {
            return _map.TryGet(key, out val);
        }

        protected override void OnEnter()
        {
            entity.propertyCollection.Add(this);
        }

        protected override void OnExit()
        {
            entity.propertyCollection.Remove(this);
            // _map is set to null after being returned, so a second OnExit does not give the same
            // map back to the pool twice.
            if (_map != null)
            {
                HashMap<int, float>.Back(_map);
                _map = null;
            }
        }
    }
}
