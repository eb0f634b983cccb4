/*
 * Parses the downloaded text as JSON. An empty reply or invalid JSON throws out of OnComplete
 * before success is recorded, and parse failures are also logged.
 */
using UnityEngine;
using pure.utils.json;

namespace pure.net
{
    public  class Req_Json : RequestHttp<JsonNode, Req_Json>
    {
        public override void OnComplete(IRemoteMemoryLoader loader)
        {
            var json = parse(loader.text);
            this.asset= json;
            OnComplete();
        }

        JsonNode parse(string str)
        {
            if (string.IsNullOrEmpty(str))
                throw new System.Exception(string.Format ("{0} response is null", url));
            try
            {
                return Json.Parse(str);
            }
            catch (System.Exception )
            {
                Debug.LogError(string.Format ("{0} parse json error", url));
                throw ;
            }

        }
    }
}
