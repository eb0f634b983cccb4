/*
 * Native request that asks the platform for one permission. Send builds a JSON message with the
 * method name, the permission and the form's guid, then passes it to NativeManager. A reply is
 * routed back to OnReply, which reads a boolean result, hands it to the optional callback and
 * marks the form done.
 */
using System;
using pure.native;
using pure.utils.json;

namespace game.native
{
    public class NativeForm_Permission : NativeForm
    {
        readonly string _permission;
        readonly NativeFormType _formType;
        private Action<bool> _call;
        public override NativeFormType formType => _formType;

        public override string method => "requestPermission";

        public NativeForm_Permission(string permission,Action<bool> call)
        {
            _permission = permission;
            _call = call;
            // Without a callback the form is a plain Call. With one it is a Get, which waits for a
            // reply.
            _formType = _call == null ? NativeFormType.Call : NativeFormType.Get;
        }

        public override void Send()
        {
            JsonObject o = new JsonObject();
            o.Add("method", method);
            o.Add("permission", _permission);
            o.Add("guid", guid);
            NativeManager.CallOrSimulate(o);
        }

        public override void OnReply(JsonNode o)
        {
            // The reply must contain a "result" entry that reads as a bool. It is read before the
            // callback check, so it is required even when no callback exists.
            var ret = o["result"].boolVal;
            if (_call != null)
            {
                _call(ret);
                // The callback is cleared after its first use, so a repeated reply cannot call it
                // again.
                _call = null;
            }

            isDone = true;
        }
    }
}
