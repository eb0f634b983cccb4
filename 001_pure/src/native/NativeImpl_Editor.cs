using System.IO;
using pure.utils.json;
using UnityEngine;

namespace pure.native
{
    // Off device, requestStart is answered with the SDK info (configURL among it) kept in
    // StreamingAssets/sdkinfo.json; every other form comes back as its own reply.
    class NativeImpl_Editor : INativeInterface
    {
        private const string SDK_FILE = "sdkinfo.json";

        void INativeInterface.CallMethod(JsonNode o)
        {
            var reply = o;
            if ((string)o["method"] == NativeMethod.REQUEST_START)
            {
                reply = Json.Parse(File.ReadAllText(Application.streamingAssetsPath + "/" + SDK_FILE));
                reply.Add("method", o["method"]);
                reply.Add("guid", o["guid"]);
            }
            NativeManager.OnReply(reply);
        }

        void INativeInterface.Log(string message, Object context, LogType type)
        {
        }

        object INativeInterface.InvokeMethod(JsonNode arg)
        {
            return null;
        }

        int INativeInterface.GetNetStatus()
        {
            return 0;
        }

        bool INativeInterface.IsValidate()
        {
            return true;
        }
    }
}
