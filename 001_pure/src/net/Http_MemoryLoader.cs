/*
 * Fetches a URL into memory with HttpWebRequest on a worker while a coroutine waits for it. Start
 * hands download to ThreadSystem.Run and polls _bSuccess each frame; download sets that flag in
 * finally whether or not it worked, and Start calls the request's OnComplete only when there was
 * no error. download sets the method and, for a POST, writes the form as JSON or URL-encoded text;
 * response then reads the body into data. text decodes data with the charset from the Content-Type
 * and falls back to UTF-8.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using pure.database;
using pure.ticker;
using pure.utils.debug;
using pure.utils.json;
using pure.utils.task;

namespace pure.net
{
    public class Http_MemoryLoader : IRemoteMemoryLoader, ILoadRunner, System.IDisposable
    {
        public bool fatal { get { return false; } }

        public byte[] data { get; private set; }
        public string text
        {
            get
            {
                // An empty body gives an empty string without looking up an encoding.
                return data.Length == 0 ? string.Empty : get_encoder().GetString(data, 0, data.Length);
            }
        }

        private bool _cancel;
        /// <summary>
        /// Means the worker has finished, not that it succeeded; error tells which.
        /// </summary>
        private bool _bSuccess;
        private string _contentType;
        private readonly Request _request;
        public bool error { get; private set; }
        public long byteLoaded { get; private set; }
        public long byteTotal { get; private set; }

        /// <summary>
        /// Parse http Headers to find correct encodeing as UTF8, ASCII, Unicode...
        /// </summary>
        /// <returns></returns>
        private Encoding get_encoder()
        {
            // Reads the charset parameter: charset=utf-8 gives utf-8, and charset=utf-8; x=1 is
            // cut at the semicolon to utf-8. An unknown name is logged, and UTF-8 is used.
            if (!string.IsNullOrEmpty(_contentType))
            {
                int index = _contentType.IndexOf("charset", StringComparison.OrdinalIgnoreCase);
                if (index > -1)
                {
                    int pos = _contentType.IndexOf('=', index);
                    if (pos > -1)
                    {
                        string charset = _contentType.Substring(pos + 1).Trim().Trim(new[] { '\'', '"' }).Trim();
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
                            GlobalLogger.Warn(String.Format("Unsupported encoding '{0}': {1}", charset, e.Message));
                        }
                        catch (NotSupportedException e)
                        {
                            GlobalLogger.Warn(String.Format("Unsupported encoding '{0}': {1}", charset, e.Message));
                        }
                    }
                }
            }

            return Encoding.UTF8;
        }

        public Http_MemoryLoader(Request req)
        {
            _request = req;
            // Starts at 1 until response replaces it with the real length.
            byteTotal = 1;
        }

        public IEnumerator Start()
        {
            // The first yield delays the start of the worker by one frame.
            yield return null;
            ThreadSystem.Run(download);
            while (!_bSuccess)
            {
                yield return null;
            }

            // On error no callback is made, so the caller must check error.
            if (error == false)
            {
                IRemoteRequest w = _request as IRemoteRequest;
                w?.OnComplete(this);
            }
        }

        private void download()
        {
            string url = _request.url;
            try
            {
                HttpWebRequest http = ServerTools.CreateRequest(url);
                http.Credentials = CredentialCache.DefaultCredentials;
                http.ContentType = "text/plain";
                post(http);
                response(http);
            }
            catch (System.Exception e)
            {
                error = true;
                GlobalLogger.Error(string.Format("[ERROR] [{0}] , {1}", url, e));
            }
            finally
            {
                // Set in finally so that the loop in Start ends even when an exception was thrown.
                _bSuccess = true;
            }
        }

        private void post(WebRequest http)
        {
            if (_request.method == HttpMethod.Get)
            {
                http.Method = "GET";
                return;
            }

            http.Method = "POST";
            // The body is built before GetRequestStream because building it sets ContentType,
            // which cannot change once the request stream is open.
            byte[] form = get_post_buffer(http);
            using (Stream stream = http.GetRequestStream())
            {
                stream.Write(form, 0, form.Length);
            }
        }

        private byte[] get_post_buffer(WebRequest web)
        {
            JsonNode o = _request.form as JsonNode;
            if (o == null)
            {
                // When the form is missing or is not a JsonNode, an empty body is sent.
                return ZeroBuffer<byte>.Buffer;
            }

            if (_request.formType == FormType.Json)
            {
                web.ContentType = "application/json";
                return Encoding.UTF8.GetBytes(o.ToString());
            }

            web.ContentType = "application/x-www-form-urlencoded";
            StringBuilder data = new StringBuilder();
            bool match = false;
            // Pairs are joined with & and have their keys and values escaped, so a with x y and b
            // with 1 gives a=x%20y&b=1; null keys or values become empty.
            foreach (var item in o)
            {
                if (match)
                {
                    data.Append("&");
                }

                match = true;
                string value = (string)item.Value;
                data.AppendFormat("{0}={1}", Uri.EscapeDataString(item.Key ?? string.Empty), Uri.EscapeDataString(value ?? string.Empty));
            }

            string str = data.ToString();
            return Encoding.UTF8.GetBytes(str);
        }

        private void response(WebRequest http)
        {
            using (HttpWebResponse res = (HttpWebResponse)http.GetResponse())
            {
                using (Stream stream = res.GetResponseStream())
                {
                    if (stream == null)
                    {
                        throw new Exception("Respsonce Stream is null");
                    }

                    // A response without Content-Length reports -1; it is read to the end of the
                    // stream and its length is known after that.
                    byteTotal = res.ContentLength;
                    _contentType = res.ContentType;
                    byteLoaded = 0;

                    byte[] buffer = new byte[4096];
                    System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                    MemoryStream ms = new MemoryStream();
                    // A known length presizes the buffer so that it does not grow while reading.
                    if (byteTotal >= 0) ms.Capacity = (int)byteTotal;
                    while (byteTotal < 0 || byteLoaded < byteTotal)
                    {
                        // Dispose sets _cancel; the loop then stops with error set and data left
                        // unset.
                        if (_cancel)
                        {
                            error = true;
                            return;
                        }

                        int readCount = stream.Read(buffer, 0, buffer.Length);
                        if (readCount == 0)
                        {
                            break;
                        }

                        byteLoaded += readCount;
                        ms.Write(buffer, 0, readCount);

                        // The stopwatch restarts after each chunk, so the five-second limit
                        // applies to the time per read, not to the whole download.
                        if (watch.ElapsedMilliseconds > 5000)
                        {
                            throw new Exception("timeout");
                        }

                        watch.Reset();
                        watch.Start();
                    }

                    if (byteTotal < 0) byteTotal = byteLoaded;
                    // A body shorter than the declared length, as when the stream ends early,
                    // fails here.
                    if (byteLoaded != byteTotal)
                    {
                        throw new Exception(string.Format("want:{0}, got:{1}", byteTotal, byteLoaded));
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    data = new byte[ms.Length];
                    // Copies the buffered bytes out; the count must equal byteTotal.
                    if (ms.Read(data, 0, data.Length) != byteTotal)
                    {
                        throw new Exception(string.Format("mem want:{0}, got:{1}", byteTotal, byteLoaded));
                    }

                    ms.Dispose();
                }

                res.Close();
            }
        }

        void System.IDisposable.Dispose()
        {
            // Only sets the flag; a download that is already past the read loop still completes.
            _cancel = true;
        }
    }
}
