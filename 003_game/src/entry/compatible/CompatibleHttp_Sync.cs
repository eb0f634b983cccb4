/*
 * Performs a blocking HTTP POST with HttpWebRequest and keeps the whole response body in memory,
 * decoding it as text using the response charset. Callers set url, args and type, then call Start,
 * which builds the request, writes a body built from a JsonNode, and reads the response in 4 KB
 * chunks. Any exception is logged and sets error instead of propagating. Dispose only sets a flag
 * that the read loop checks between chunks.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using pure.database;
using pure.net;
using pure.utils.debug;
using pure.utils.json;

namespace game.entry.compatible
{

    public class CompatibleHttp_Sync : IDisposable
    {
        /// <summary>
        /// Set by Dispose; checked before each chunk read.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Content-Type captured from the response; get_encoder reads the charset from it.
        /// </summary>
        private string _contentType;

        public string url;
        public object args;
        public FormType type = FormType.Json;

        public bool error { get; private set; }

        public bool fatal => false;

        public long byteLoaded { get; set; }

        public long byteTotal { get; set; }

        /// <summary>
        /// Stays null until a complete response has been read and its length verified.
        /// </summary>
        public byte[] data { get; private set; }

        public string text
        {
            get
            {
                if(data != null && data.Length > 0)
                    return get_encoder().GetString(data, 0 , data.Length);
                return string.Empty;
            }
        }

        /// <summary>
        /// For "application/json; charset=utf-8" this takes the text after '=' up to any ';' and
        /// resolves "utf-8". Without a charset, or with a name the runtime rejects, it logs a
        /// warning where applicable and falls back to UTF-8.
        /// </summary>
        private Encoding get_encoder()
        {
            if (!string.IsNullOrEmpty(_contentType))
            {
                int pos = _contentType.IndexOf("charset", StringComparison.OrdinalIgnoreCase);
                if (pos > -1)
                {
                    int pos2 = _contentType.IndexOf('=', pos);
                    if (pos2 > -1)
                    {
                        string charset = _contentType.Substring(pos2 + 1).Trim().Trim('\'', '"').Trim();
                        int end = charset.IndexOf(';');
                        if (end > -1)
                        {
                            charset = charset.Substring(0, end);
                        }
                        try
                        {
                            return Encoding.GetEncoding(charset);
                        }
                        catch (ArgumentException e)
                        {
                            GlobalLogger.Warn($"Unsupported encoding '{charset}': {e.Message}");
                        }
                        catch (NotSupportedException e)
                        {
                            GlobalLogger.Warn($"Unsupported encoding '{charset}': {e.Message}");
                        }
                    }
                }
            }
            return Encoding.UTF8;
        }

        /// <summary>
        /// Accepts a server certificate only when the SSL policy check reports no errors.
        /// </summary>
        private static bool check_validation(object sender,
            X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        private static HttpWebRequest create_request(string url)
        {
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
            if (http.RequestUri.Scheme == "https")
            {
                // ServicePointManager's callback is process-wide, so this affects every later
                // HTTPS request in the process.
                ServicePointManager.ServerCertificateValidationCallback = check_validation;
            }

            return http;
        }

        public void Start()
        {
            try
            {
                HttpWebRequest http = create_request(url);
                http.Credentials = CredentialCache.DefaultCredentials;
                // A placeholder type that get_post_buffer replaces when args is a JsonNode.
                http.ContentType = "text/plain";
                // The body must be written before GetResponse is called, so post runs first.
                post(http);
                response(http);
            }
            catch (Exception ex)
            {
                error = true;
                GlobalLogger.Error($"[ERROR] [{url}] , {ex}");
            }
        }

        private void post(WebRequest http)
        {
            http.Method = "POST";
            byte[] buffer = get_post_buffer(http);
            using (Stream stream = http.GetRequestStream())
            {
                stream.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Without a JsonNode in args, ZeroBuffer's buffer is sent and the content type stays as
        /// set before.
        /// </summary>
        private byte[] get_post_buffer(WebRequest web)
        {
            JsonNode node = args as JsonNode;
            if ( node == null )
                return ZeroBuffer<byte>.Buffer;

            if (type == FormType.Json)
            {
                web.ContentType = "application/json";
                return Encoding.UTF8.GetBytes(node.ToString());
            }
            else
            {
                // Form mode escapes each key and value and joins them with '&': {a:"1", b:"x y"}
                // becomes "a=1&b=x%20y".
                web.ContentType = "application/x-www-form-urlencoded";
                StringBuilder builder = new StringBuilder();
                bool started = false;
                foreach (var pair in node)
                {
                    if (started)
                    {
                        builder.Append("&");
                    }
                    started = true;
                    string valueString = (string)pair.Value;
                    // A null value is sent as an empty string, for example "a=".
                    builder.AppendFormat("{0}={1}", Uri.EscapeDataString(pair.Key), Uri.EscapeDataString(valueString ?? string.Empty));
                }

                string buff = builder.ToString();
                return Encoding.UTF8.GetBytes(buff);
            }
        }

        private void response(WebRequest http)
        {
            using (HttpWebResponse rsp = (HttpWebResponse)http.GetResponse())
            {
                using (Stream stream = rsp.GetResponseStream())
                {
                    if (stream == null)
                        throw new Exception("Respsonce Stream is null");

                    // The response Content-Length, when known, sets both the buffer capacity and the
                    // end of the read loop.
                    byteTotal = rsp.ContentLength;
                    // HttpWebResponse reports -1 when the server sends no Content-Length; the loop
                    // then runs until the stream ends.
                    bool unknownLength = byteTotal < 0;
                    _contentType = rsp.ContentType;
                    byteLoaded = 0;
                    byte[] buffer = new byte[4096];
                    Stopwatch sw = Stopwatch.StartNew();
                    MemoryStream mem = new MemoryStream();
                    // Presizes the buffer to the declared length, or 0 when it is unknown.
                    mem.Capacity = (int)Math.Max(byteTotal, 0);
                    while (unknownLength || byteLoaded < byteTotal)
                    {
                        // Cancelling returns quietly, leaving data null and error false.
                        if (_cancel) return;

                        int count = stream.Read(buffer, 0, buffer.Length);
                        if (count == 0) break;
                        byteLoaded += count;
                        mem.Write(buffer, 0, count);
                        // The stopwatch restarts after every chunk, so the five-second limit
                        // applies to each single read, checked after that read returns.
                        if (sw.ElapsedMilliseconds > 5000)
                        {
                            throw new Exception("timeout");
                        }

                        sw.Reset();
                        sw.Start();
                    }

                    // With an unknown length the bytes read become the total, so the check below
                    // passes.
                    if (unknownLength) byteTotal = byteLoaded;

                    // A declared length that the stream did not fully deliver raises an error,
                    // which Start catches.
                    if (byteLoaded != byteTotal)
                    {
                        throw new Exception($"want:{byteTotal}, get:{byteLoaded}");
                    }

                    mem.Seek(0, SeekOrigin.Begin);
                    data = new byte[mem.Length];
                    if (mem.Read(data, 0, data.Length) != byteTotal)
                    {
                        throw new Exception($"mem want:{byteTotal}, get:{byteLoaded}");
                    }

                    mem.Dispose();
                }

                rsp.Close();
            }
        }

        /// <summary>
        /// Only flags cancellation; a read already in progress is not interrupted.
        /// </summary>
        void IDisposable.Dispose()
        {
            _cancel = true;
        }
    }
}
