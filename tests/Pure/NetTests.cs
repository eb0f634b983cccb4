/*
 * Tests HTTP, web and OSS loaders against a local HttpListener on a random port, served from a
 * background thread. The listener answers /chunked.bin chunked with no length and /echo with the
 * content type and body it got. Paths ending in /cfg.json get a JSON 200; anything else gets 404
 * "none". _hits counts requests as they arrive, and each reply is held 50 ms after counting, so a
 * test can act while a request is in flight. xUnit makes a new instance for each test, so each
 * test gets its own listener, and Dispose closes it.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using pure.assetdb;
using pure.net;
using pure.utils.task;
using Xunit;

[Collection("engine")]
public class NetTests : IDisposable
{
    readonly HttpListener _http = new HttpListener();
    readonly string _root;
    int _hits;

    public NetTests()
    {
        var port = new Random().Next(20000, 60000);
        _root = $"http://127.0.0.1:{port}/";
        // HttpListener prefixes must end with '/', which _root does.
        _http.Prefixes.Add(_root);
        _http.Start();
        // A background thread does not keep the test process alive once the tests end.
        new Thread(serve) { IsBackground = true }.Start();
    }

    void serve()
    {
        // Closing the listener in Dispose makes the blocked GetContext throw, and the empty catch
        // ends the thread without error.
        try
        {
            while (_http.IsListening)
            {
                var ctx = _http.GetContext();
                // The count is raised before the 50 ms hold, so a test sees the request as soon as
                // it arrives.
                Interlocked.Increment(ref _hits);
                Thread.Sleep(50);
                if (ctx.Request.Url.AbsolutePath == "/chunked.bin")
                {
                    // Sent without Content-Length, so a HEAD request reports no size.
                    ctx.Response.SendChunked = true;
                    var chunk = Encoding.UTF8.GetBytes("chunked body");
                    ctx.Response.OutputStream.Write(chunk, 0, chunk.Length);
                    ctx.Response.Close();
                    continue;
                }
                if (ctx.Request.Url.AbsolutePath == "/echo")
                {
                    // Answers with the content type and body it was sent.
                    var echo = Encoding.UTF8.GetBytes(ctx.Request.ContentType + "|" + new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd());
                    ctx.Response.OutputStream.Write(echo, 0, echo.Length);
                    ctx.Response.Close();
                    continue;
                }
                var ok = ctx.Request.Url.AbsolutePath.EndsWith("/cfg.json");
                ctx.Response.StatusCode = ok ? 200 : 404;
                var body = Encoding.UTF8.GetBytes(ok ? "{\"name\":\"pure\",\"n\":3}" : "none");
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
        catch (Exception)
        {
        }
    }

    public void Dispose()
    {
        _http.Close();
    }

    [Fact]
    public void Json_request_through_the_loader_queue_is_shared_and_parsed()
    {
        Engine.Start();
        int calls = 0;
        var req = AssetDB.loader.Load<pure.utils.json.JsonNode, Req_Json>(new Req_Json { url = _root + "cfg.json" }, r => calls++, true);
        // A second Load for the same url returns the queued request, so one server hit and one
        // callback serve both.
        var same = AssetDB.loader.Load(new Req_Json { url = _root + "cfg.json" });
        Assert.Same(req, same);
        Assert.True(Engine.FramesUntil(() => req.isDone));
        Assert.False(req.error);
        Assert.Equal(LoadResult.OK, req.result);
        Assert.Equal("pure", (string)req.asset["name"]);
        Assert.Equal(1, calls);
        Assert.Equal(1, _hits);
    }

    [Fact]
    public void Missing_file_ends_the_request_as_an_error_with_its_callback()
    {
        Engine.Start();
        Req_Bytes done = null;
        // The 404 reply ends the request as an error, and the callback still gets the request.
        var req = AssetDB.loader.Load<byte[], Req_Bytes>(new Req_Bytes { url = _root + "lost.bytes" }, r => done = r, true);
        Assert.True(Engine.FramesUntil(() => req.isDone));
        Assert.True(req.error);
        Assert.Equal(LoadResult.Error, req.result);
        Assert.Same(req, done);
    }

    [Fact]
    public void File_of_unknown_size_from_a_server_without_content_length_is_not_reported_as_downloaded()
    {
        Engine.Start();
        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "nettests_" + Guid.NewGuid().ToString("N"), "chunked.bin");
        var loader = new Http_FileLoader { url = _root + "chunked.bin", path = path };
        IRemoteFileLoader remote = loader;
        remote.RetryCount(2);
        remote.Load();
        // SpinUntil polls done for up to 10 seconds without pumping engine frames.
        Assert.True(SpinWait.SpinUntil(() => loader.done, 10000));
        Assert.Equal(-1, remote.errno);
        // With no size known, the loader reports errno -1 and leaves no file at the path.
        Assert.False(System.IO.File.Exists(path));
    }

    [Fact]
    public void Memory_download_without_content_length_reads_the_body_to_the_end()
    {
        Engine.Start();
        var req = new Req_String { url = _root + "chunked.bin" };
        var loader = new Http_MemoryLoader(req);
        CoroutineTask.StartCoroutine(loader.Start());
        Assert.True(Engine.FramesUntil(() => req.isDone || loader.error));
        Assert.False(loader.error);
        Assert.Equal("chunked body", req.asset);
        // Without Content-Length, the body is read to the end: "chunked body" is 12 bytes.
        Assert.Equal(12, loader.byteTotal);
    }

    [Fact]
    public void Web_post_of_a_json_form_reaches_the_server_as_json()
    {
        Engine.Start();
        var form = new pure.utils.json.JsonObject();
        // The space and '&' would be changed by form encoding, so the echo shows whether the body
        // went out as plain JSON text.
        form["cmd"] = "a b&c";
        var req = new Req_String { url = _root + "echo", method = HttpMethod.Post, formType = FormType.Json, form = form };
        CoroutineTask.StartCoroutine(new Web_MemoryLoader(req).Start());
        Assert.True(Engine.FramesUntil(() => req.isDone));
        Assert.Equal("application/json|" + form.ToString(), req.asset);
    }

    [Fact]
    public void Oss_memory_download_disposed_while_it_reads_ends_as_an_error_without_completing()
    {
        Engine.Start();
        // The OSS service points at the local server; the bucket and keys are arbitrary values.
        var oss = (IStorageService)new Oss_Setting { endpoint = _root, bucketName = "bucket", accessKeyId = "id", accessKeySecret = "secret" }.GetService();
        var req = new Req_String { url = "cfg.json" };
        var loader = oss.SetName("cfg.json").GetLoader(req);
        CoroutineTask.StartCoroutine(loader.Start());
        // The server holds its reply for a moment after the request arrives.
        Assert.True(Engine.FramesUntil(() => _hits == 1));
        ((IDisposable)loader).Dispose();
        Assert.True(Engine.FramesUntil(() => loader.error));
        // The request stays not done, so a disposed loader does not complete it.
        Assert.False(req.isDone);
    }
}
