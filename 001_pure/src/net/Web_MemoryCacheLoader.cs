/*
 * Fetches a URL with a plain UnityWebRequest GET as a coroutine; when no error is reported, it
 * stores the body in data and calls the request's OnComplete. text decodes data as UTF-8.
 */
using System;
using System.Collections;
using pure.utils.debug;
using UnityEngine;
using UnityEngine.Networking;

namespace pure.net
{
    public class Web_MemoryCacheLoader : IRemoteMemoryLoader,ILoadRunner,IDisposable
    {
        private bool _cancel;
        private Request _req;
        private DownloadHandler _download;

        public bool error { get; private set; }
        public bool fatal { get { return false; } }
        public long byteLoaded { get; private set; }
        public long byteTotal { get; }

        public byte[] data { get; private set; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }

        public Web_MemoryCacheLoader(Request req)
        {
            _req = req;
            // When the request gives no positive size, 10000 is used only to scale progress.
            byteTotal = (long)req.totalValue;
            if (byteTotal <= 0)
            {
                byteTotal = 10000;
            }

            byteLoaded = 0;
        }

        public void Dispose()
        {
        }

        public IEnumerator Start()
        {
            using (UnityWebRequest web = UnityWebRequest.Get(_req.url))
            {
                UnityWebRequestAsyncOperation o = web.SendWebRequest();
                while (!o.isDone)
                {
                    byteLoaded = (long)(o.progress * byteTotal);
                    yield return null;
                }

                // Any non-empty error text fails the load, which logs the error and skips the
                // callback, leaving data unset.
                if (!string.IsNullOrEmpty(web.error))
                {
                    error = true;
                    Debug.LogError(_req.url + " load fail, err: " + web.error);
                    yield break;
                }

                data = web.downloadHandler.data;
                if (error == false)
                {
                    IRemoteRequest w = _req as IRemoteRequest;
                    w?.OnComplete(this);
                }
            }
        }
    }
}
