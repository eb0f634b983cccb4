/*
 * Startup request to the native side. The reply is stored as NativeManager.sdkInfo and also passed
 * to RemoteAssetSite.ParseSkdInfo, then the form is marked done.
 */
using pure.native;
using pure.net;
using pure.utils.json;

namespace game.native
{
    public class NativeForm_Start : NativeForm
    {
        public override NativeFormType formType => NativeFormType.Get;
        public override string method => "requestStart";
        public override void Send()
        {
            JsonObject o = new JsonObject();
            o.Add("method", method);
            o.Add("guid", guid);
            NativeManager.CallOrSimulate(o);
        }
        public override void OnReply(JsonNode o)
        {
            // The whole reply node is kept, so other code can read any SDK field from it later.
            NativeManager.sdkInfo = o;
            RemoteAssetSite.ParseSkdInfo(o);
            isDone = true;
        }
    }
}
