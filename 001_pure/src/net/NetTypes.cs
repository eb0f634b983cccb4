/*
 * Networking contracts for remote loads: loader runners with byte counts and error flags, storage
 * services that hand out loaders per request kind, and callbacks for storage config parsing and
 * progress.
 */
using System;
using System.Collections;
using pure.utils.json;

namespace pure.net
{
    public enum FormType
    {
        WWW = 0,
        Json = 1,
    }

    public enum HttpMethod
    {
        Get = 0,
        Post = 1,
    }

    public interface ILoadRunner : IDisposable
    {
        IEnumerator Start();
        bool error { get; }
        bool fatal { get; }
        long byteLoaded { get; }
        long byteTotal { get; }
    }

    public interface IRemoteFile : ILoadRunner
    {
    }

    public interface IRemoteFileLoader
    {
        void Load();
        void SetProgress(ProgressCallback cb);
        void SetThreadPolicy(LoadThreadPolicy p);
        void RetryCount(int v);
        void Abort();
        int errno { get; }
        string errmsg { get; }
    }

    public interface IRemoteMemoryLoader : ILoadRunner, IDisposable
    {
        byte[] data { get; }
        string text { get; }
    }

    public interface IRemoteRequest
    {
        void OnComplete(IRemoteMemoryLoader loader);
    }

    /// <summary>
    /// SetName and SetVersion return the service so calls can be chained, as WebAot_LoadAssetDB
    /// does.
    /// </summary>
    public interface IStorageService
    {
        IRemoteMemoryLoader GetLoader(Request req);
        IStorageService SetName(string file);
        IStorageService SetVersion(long v);
        string GetUniqueId();
        IRemoteFile GetFile(Req_File req);
        IRemoteFile GetAsset(Req_AssetFile req);
        IRemoteFileLoader GetFileLoader(Req_File req);
    }

    public interface IStorageServiceConfig
    {
        IStorageService GetService();
    }

    public enum LoadThreadPolicy
    {
        Pooling = 0,
        NonePooling = 1,
    }

    public delegate IStorageServiceConfig ParseStorgeConfigCallback(JsonNode jo);

    public delegate void ProgressCallback(long increment, bool done);

    public enum ServerMode
    {
        Standalone = 0,
        Server = 1,
    }
}
