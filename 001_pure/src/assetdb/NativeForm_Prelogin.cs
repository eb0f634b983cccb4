using pure.utils.json;
using UnityEngine;

namespace pure.assetdb
{
        /// <summary>
        /// Sends a "requestStart" call to the native layer and keeps the reply.
        /// </summary>
        public class NativeForm_Prelogin : pure.native.NativeForm
        {
                public JsonNode response;
                public override pure.native.NativeFormType formType {
                        get { return pure.native.NativeFormType.Get; }
                }
                
                public override string method {
			get { return "requestStart"; }
		}

                public override void Send()
                {
                        var jo = new JsonObject();
                        jo.Add("method", method);
                        jo.Add("guid", guid);
                        // CallOrSimulate is given only the method name and this form's guid.
                        pure.native.NativeManager.CallOrSimulate(jo);
                }

                public override void OnReply(JsonNode o)
                {
                        response = o;
                        // The reply is parsed into RemoteAssetSite before isDone is raised, so
                        // waiters see the parsed info.
                        pure.net.RemoteAssetSite.ParseSkdInfo(o);
                        isDone = true;
                }
        }
}
