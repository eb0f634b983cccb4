/*
 * Models one request to native code and the handling of its replies. A caller assigns guid, then
 * Send passes the form's JSON, carrying that guid, to NativeManager.CallOrSimulate, and replies
 * arrive through OnReply. NativeForm_Lua builds the request from a Lua table and, when given a
 * callback, calls it with that table and each reply converted to Lua.
 */
using pure.utils.json;
using XLua;

namespace pure.native
{
    public abstract class NativeForm
    {
        public int guid { get; set; }
        public bool isDone { get; protected set; }
        public abstract NativeFormType formType { get; }
        public abstract string method { get; }
        public abstract void Send();
        public abstract void OnReply(JsonNode o);

        /// <summary>
        /// NativeHandler_FormResponse keeps a form that returns true registered after a reply, so
        /// it can receive more than one.
        /// </summary>
        public virtual bool multi
        {
            get { return false; }
        }

        public virtual void Dispose()
        {
        }
    }

    public class NativeForm_Lua : NativeForm
    {
        private JsonNode _form;
        private readonly LuaFunction _call;
        private readonly LuaTable _self;
        public override NativeFormType formType { get; }
        public override string method { get; }
        public override bool multi { get; }

        public NativeForm_Lua(LuaTable d) : this(d, null)
        {
        }

        public NativeForm_Lua(LuaTable d, LuaFunction call)
        {
            _self = d;
            // multi stays false unless the table holds a boolean "multi" entry.
            if (_self.TryGet("multi", out bool m))
            {
                multi = m;
            }

            _form = d.ToJson();
            // The table must carry a "method" entry; it is read from the JSON copy, not from the
            // table.
            method = (string)_form["method"];
            _call = call;
            // A callback makes this a Get form, answered to Lua; without one it is a Call.
            formType = _call != null ? NativeFormType.Get : NativeFormType.Call;
        }

        public override void Send()
        {
            // guid must be assigned before Send, because it is written here into both the JSON and
            // the Lua table that the callback later receives.
            _form.Add("guid", guid);
            _self.Set("guid", guid);
            NativeManager.CallOrSimulate(_form);
        }

        public override void OnReply(JsonNode o)
        {
            // For a form that is not multi, its reply sets isDone.
            if (!multi)
                isDone = true;
            if (_call != null)
            {
                var p = o.ToLua(_call.luaEnv);
                _call.Action(_self, p);
            }
        }
    }
}
