// Stand-in for the Aliyun OSS client library: GetObject is a plain HTTP GET of {endpoint}/{bucket}/{key}.
using System.IO;
using System.Net.Http;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private static readonly HttpClient s_http = new HttpClient();
        private readonly string _endpoint;

        /// <summary>
        /// Ignores both keys, so requests go unsigned; the real client signs them.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            _endpoint = endpoint.TrimEnd('/');
        }

        public OssObject GetObject(string bucketName, string key)
        {
            var req = new HttpRequestMessage(HttpMethod.Get, $"{_endpoint}/{bucketName}/{key}");
            var res = s_http.Send(req, HttpCompletionOption.ResponseHeadersRead);
            res.EnsureSuccessStatusCode();
            return new OssObject { Content = res.Content.ReadAsStream() };
        }
    }

    public class OssObject
    {
        public Stream Content { get; internal set; }
    }
}
