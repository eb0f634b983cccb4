/*
 * Delivers replies from native code to their receivers. NativeHandler_Delegate ignores Add and
 * passes every reply to its action. NativeHandler_FormResponse keeps forms keyed by guid, hands a
 * reply to the form whose guid matches, and drops that form after the reply unless it is multi.
 */
using System.Collections.Generic;
using pure.utils.json;

namespace pure.native
{
    public abstract class NativeHandler
    {
        internal abstract void OnReply(JsonNode o);
        internal abstract void Add(NativeForm request);
    }

    class NativeHandler_Delegate : NativeHandler
    {
        private readonly System.Action<JsonNode> _call;

        internal NativeHandler_Delegate(System.Action<JsonNode> call)
        {
            _call = call;
        }

        internal override void Add(NativeForm request)
        {
        }

        internal override void OnReply(JsonNode o)
        {
            _call(o);
        }
    }

    class NativeHandler_FormResponse : NativeHandler
    {
        internal override void Add(NativeForm request)
        {
            // Dictionary.Add throws if a form with the same guid is still registered, so guids
            // must be unique among pending forms.
            _formMap.Add(request.guid, request);
        }

        internal override void OnReply(JsonNode o)
        {
            // A reply is matched only through its "guid" field.
            int guid = (int)o["guid"];
            if (!_formMap.TryGetValue(guid, out var form))
            {
                // 已经被抛弃的请求.
                return;
            }

            form.OnReply(o);
            if (!form.multi)
                _formMap.Remove(guid);
        }

        /// <summary>
        /// After removal, later replies for that guid are ignored by OnReply.
        /// </summary>
        internal void Remove(int guid)
        {
            _formMap.Remove(guid);
        }

        private Dictionary<int, NativeForm> _formMap = new Dictionary<int, NativeForm>();
    }
}
