/*
 * Sends a GET or a POST through UnityWebRequest as a coroutine and reports progress as a fraction
 * of an estimated size. On success it stores the body in data and calls the request's OnComplete.
 * create_www builds the request from the method and form type, and throws when a POST form does
 * not match its type. text decodes data as UTF-8.
 */
using System;
using System.Collections;
using System.Text;
using pure.database;
using pure.ticker;
using pure.utils.debug;
using pure.utils.json;
using UnityEngine;
using UnityEngine.Networking;

namespace pure.net
{
    public class Web_MemoryLoader : IRemoteMemoryLoader,ILoadRunner,IDisposable
    {
        private Request _req;

        public void Dispose()
        {
        }

        public bool error { get; private set; }
        public bool fatal { get { return false; } }
        public long byteLoaded { get; private set; }
        public long byteTotal { get; }

        public byte[] data { get; private set; }
        public string text { get { return Encoding.UTF8.GetString(data); } }

        public Web_MemoryLoader(Request req)
        {
            _req = req;
            // Without a positive size from the request, 10000 bytes is assumed so that progress
            // can still move.
            byteTotal = (long)req.totalValue;
            if (byteTotal <= 0)
            {
                byteTotal = 10000;
            }

            byteLoaded = 0;
        }

        public IEnumerator Start()
        {
            using (UnityWebRequest web = create_www())
            {
                UnityWebRequestAsyncOperation a = web.SendWebRequest();
                while (!a.isDone)
                {
                    // Clamping the fraction to 0 to 1 keeps byteLoaded between 0 and byteTotal;
                    // for example, 0.5 of 10000 gives 5000.
                    float progressValue = Math.Max(0f, Math.Min(1f, a.progress));
                    byteLoaded = (long)(byteTotal * progressValue);
                    yield return null;
                }

                // Set to the full size once the request ends, whether or not it worked.
                byteLoaded = byteTotal;
                if (web.result != UnityWebRequest.Result.Success)
                {
                    error = true;
                    GlobalLogger.Error(string.Format("WWW Error: url ={0}\r\n", _req) + "Message: " + web.error);
                    yield break;
                }

                error = false;
                data = web.downloadHandler.data;
                IRemoteRequest w = _req as IRemoteRequest;
                w?.OnComplete(this);
            }
        }

        private UnityWebRequest create_www()
        {
            // A timestamp is added as the t query parameter, so each call requests a different
            // URL.
            string uri = string.Format("{0}?t={1}", _req.url, SystemTime.GetTimeStamp());
            if (_req.method == HttpMethod.Get)
            {
                return UnityWebRequest.Get(uri);
            }

            // A POST body comes from the form: a WWWForm for WWW and a JsonNode for Json; any
            // other form type throws.
            switch (_req.formType)
            {
                case FormType.WWW:
                    WWWForm wwwForm = _req.form as WWWForm;
                    if (wwwForm == null)
                    {
                        // The exception is thrown from the first step of Start, before any request
                        // is sent.
                        throw new Exception(string.Format("{0} require WWWForm , now is {1}", _req.url, _req.form));
                    }

                    return UnityWebRequest.Post(uri, wwwForm);
                case FormType.Json:
                    JsonNode o = _req.form as JsonNode;
                    if (o == null)
                    {
                        throw new Exception(string.Format("{0} require JsonObject , now is {1}", _req.url, _req.form));
                    }

                    string buf = o.ToString();
                    // Sent as it is, with its JSON content type, not escaped as form data.
                    return UnityWebRequest.Post(uri, buf, "application/json");
                default:
                    throw new Exception(_req.url + " has no post data");
            }
        }
    }
}
