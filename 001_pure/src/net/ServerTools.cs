/*
 * Creates an HttpWebRequest for a URL; non-HTTP schemes fail the cast.
 */
using System.Net;

namespace pure.net
{
    public static class ServerTools
    {
        public static HttpWebRequest CreateRequest(string url)
        {
            return (HttpWebRequest)WebRequest.Create(url);
        }
    }
}
