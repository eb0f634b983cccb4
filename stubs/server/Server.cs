// Stand-in for the game's server: serves the files of a folder (config JSON, version data, bundles) over HTTP on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Threading;

public static class StandInServer
{
    public static HttpListener Start(string folder, int port)
    {
        var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        new Thread(() =>
        {
            while (http.IsListening)
            {
                HttpListenerContext c;
                try { c = http.GetContext(); } catch (Exception) { return; }
                var path = Path.Combine(folder, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/'));
                if (File.Exists(path))
                {
                    var bytes = File.ReadAllBytes(path);
                    c.Response.ContentLength64 = bytes.Length;
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    c.Response.StatusCode = 404;
                }
                c.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return http;
    }

    // server [folder] [port]
    static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "stubs/server/site", args.Length > 1 ? int.Parse(args[1]) : 8090);
        Console.WriteLine("serving on 127.0.0.1");
        Thread.Sleep(Timeout.Infinite);
    }
}
