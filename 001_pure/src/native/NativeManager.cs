/*
 * Routes messages between game code and the native side. Start picks the platform interface and
 * must run before CallOrSimulate. Send numbers each form and registers Get forms with a handler
 * for their method. OnReply passes each reply to the handler of its method. CallOrSimulate sends
 * to native, or loops the message back as its own reply when the interface is not valid.
 */
using System.Collections.Generic;
using pure.utils.json;

namespace pure.native
{
    public static class NativeManager
    {
        public static JsonNode configInfo;
        public static JsonNode sdkInfo;
        public static string AndroidPackage;

        private static INativeInterface s_native;
        private static int s_guid;
        private static readonly Dictionary<string, NativeHandler> s_handlers = new Dictionary<string, NativeHandler>();

        public static void Start()
        {
            s_native = NativeFactory.GetInterface();
        }

        public static void Send(NativeForm form)
        {
            // Pre-increment makes the first guid 1.
            form.guid = ++s_guid;
            if (form.formType == NativeFormType.Get)
            {
                // One handler per method name, created on the first Get form for that method.
                if (!s_handlers.TryGetValue(form.method, out var handler))
                    s_handlers.Add(form.method, handler = new NativeHandler_FormResponse());
                handler.Add(form);
            }
            form.Send();
        }

        public static void CallOrSimulate(JsonNode o)
        {
            if (s_native.IsValidate())
                s_native.CallMethod(o);
            else
                OnReply(o);
        }

        public static void OnReply(JsonNode o)
        {
            // Replies for a method with no handler are dropped.
            if (s_handlers.TryGetValue((string)o["method"], out var handler))
                handler.OnReply(o);
        }

        public static void SetAppProperty(string key, JsonNode value)
        {
            var o = new JsonObject();
            o.Add("method", "setAppProperty");
            o.Add("key", key);
            o.Add("value", value);
            CallOrSimulate(o);
        }

        public static void ClearHandler()
        {
            // Discards every handler together with the forms still waiting on them.
            s_handlers.Clear();
        }
    }
}
