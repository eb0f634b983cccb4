// Stand-in for the Unity engine: UnityWebRequest and its handlers over real HTTP (System.Net.Http)
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        public byte[] data
        {
            // Always an empty array in this stub, unlike Unity, where it holds the fields added to
            // the form in encoded form; a request built from a form here therefore sends no body.
            get { return new byte[0]; }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        static readonly HttpClient s_client = new HttpClient();
        readonly HttpRequestMessage m_message;
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        byte[] m_body;
        string m_contentType;

        public UnityWebRequest(string url, string method)
        {
            m_message = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public DownloadHandler downloadHandler { get; set; }

        public Result result { get; private set; }

        public string error { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Post(string uri, string postData)
        {
            return Post(uri, postData, "application/x-www-form-urlencoded");
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            return new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), m_body = Encoding.UTF8.GetBytes(postData), m_contentType = contentType };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer(), m_body = formData.data, m_contentType = "application/x-www-form-urlencoded" };
        }

        public void SetRequestHeader(string name, string value)
        {
            // A header that HttpRequestMessage.Headers will not hold, such as Content-Type, is
            // dropped without notice in this stub, while Unity applies it to the request.
            m_message.Headers.TryAddWithoutValidation(name, value);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            if (m_body != null)
            {
                m_message.Content = new ByteArrayContent(m_body);
                m_message.Content.Headers.TryAddWithoutValidation("Content-Type", m_contentType);
            }
            Task.Run(() => Send(op));
            return op;
        }

        async Task Send(UnityWebRequestAsyncOperation op)
        {
            try
            {
                using (var resp = await s_client.SendAsync(m_message, HttpCompletionOption.ResponseHeadersRead, m_cancel.Token))
                {
                    long total = resp.Content.Headers.ContentLength ?? -1;
                    var buffer = new MemoryStream();
                    using (var stream = await resp.Content.ReadAsStreamAsync(m_cancel.Token))
                    {
                        var chunk = new byte[81920];
                        int n;
                        while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, m_cancel.Token)) > 0)
                        {
                            buffer.Write(chunk, 0, n);
                            if (total > 0)
                                op.progress = Math.Min(0.99f, (float)buffer.Length / total);
                        }
                    }
                    downloadHandler?.Receive(buffer.ToArray());
                    if (resp.IsSuccessStatusCode)
                        result = Result.Success;
                    else
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is OperationCanceledException ? "Request aborted" : e.Message;
            }
            op.Complete();
        }

        public void Dispose()
        {
            m_cancel.Cancel();
            m_message.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAssetBundle(uri) };
        }
    }

    public class DownloadHandler : IDisposable
    {
        volatile byte[] m_data;

        public byte[] data
        {
            get { return m_data; }
        }

        internal virtual void Receive(byte[] bytes)
        {
            m_data = bytes;
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it releases the handler's native buffer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string m_url;
        AssetBundle m_bundle;

        internal DownloadHandlerAssetBundle(string url)
        {
            m_url = url;
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_bundle == null && data != null)
                    m_bundle = AssetBundle.Open(new Uri(m_url).AbsolutePath, data);
                return m_bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
        }
    }
}
