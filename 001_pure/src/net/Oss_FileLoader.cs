/*
 * Fetches objects from an Aliyun OSS bucket, either to a file on disk checked against an MD5 hash
 * or into memory, and uses HTTP loaders instead when the storage setting asks for URL access.
 * Oss_Setting is parsed from JSON and creates Oss_Service. Oss_Service holds the current object
 * name and hands out the file, asset and memory loaders. Oss_FileLoader is set up from a request,
 * then Load runs its download on a worker thread while callers poll done and read errno and
 * byteLoaded. Oss_MemoryLoader runs as a coroutine that waits for its worker thread and then
 * passes itself to the request's OnComplete.
 */
using System;
using System.IO;
using Aliyun.OSS;
using pure.assetdb;



using pure.utils.task;

using pure.utils.fileTools;
using pure.utils.mathTools;

namespace pure.net
{
    public class Oss_FileLoader : IRemoteFileLoader
    {
        /// <summary>
        /// Expected MD5 of the downloaded content; any other value ends the attempt with errno -1.
        /// </summary>
        public HashCode hash;
        /// <summary>
        /// Bytes written so far in the current fetch; reset to 0 before each fetch starts.
        /// </summary>
        public long  byteLoaded;
        public long  byteTotal;
        /// <summary>
        /// Destination file; its directory is created on demand, and if the file already exists
        /// nothing is fetched.
        /// </summary>
        public string path;
        bool _aborted;
        /// <summary>
        /// 0 on success and -1 on any failure; reset at the start of every attempt.
        /// </summary>
        public int errno { get; private set; }
        public string errmsg { get; private set; }
        LoadThreadPolicy _policy;
        ProgressCallback _progress;

        Oss_Service _oss;
        /// <summary>
        /// Set true at the end of each attempt and again after the last one; begin clears it before
        /// each attempt.
        /// </summary>
        public bool done { get; private set; }
        public void MarkDone()
        {
            done=true;
        }

        /// <summary>
        /// Sets the total number of attempts, not extra ones: the default 1 means a single try, and
        /// 0 or less skips downloading but still reports done.
        /// </summary>
        public void RetryCount(int v)
        {
            this._retry = v;
           
        }

        public void Abort()
        {
            _aborted = true;
        }

        void IRemoteFileLoader.SetThreadPolicy(LoadThreadPolicy p)
        {
            this._policy = p;
        }
        void IRemoteFileLoader.SetProgress(ProgressCallback cb)
        {
            this._progress = cb;
        }
        public Oss_FileLoader Set(Req_File req,Oss_Service o)
        {
            path = req.saveFile;
            hash = req.fileHashCode;
            byteTotal = req.fileSize;
            _oss = o;
            return this;
        }
        public Oss_FileLoader Set(Req_AssetFile req, Oss_Service o)
        {
           IFileAsset d=req.asset;
           path = string.Format( "{0}/{1}.{2}",FileTools.persistentCachePath,
               d.filePath, d.hashCode);
            hash = d.hashCode;
            byteTotal = d.fileSize;
            _oss = o;
            return this;
        }

        /// <summary>
        /// Runs begin off the calling thread; the policy only chooses between ThreadSystem.Run and
        /// RunClean.
        /// </summary>
        public void Load()
        {
            if(_policy == LoadThreadPolicy.Pooling)
                ThreadSystem.Run(begin);
            else
                ThreadSystem.RunClean(begin);
        }
        int _retry=1;
        /// <summary>
        /// One pooled buffer serves every attempt. The loop stops at the first attempt that leaves
        /// errno at 0, or once Abort was called. For example, with _retry 3 and two failures, the
        /// third attempt runs. Afterwards the progress callback gets (0, true) as the end signal,
        /// and the buffer goes back to the pool.
        /// </summary>
        void begin()
        {
            byte[] buffer = RemoteBufferPool.Obtain();
            for (int i = 0; i < _retry; ++i)
            {

                errmsg = string.Empty;
                errno = 0;
                done = false;
                download(buffer);
                if (errno == 0 || _aborted) break;
            }
            done = true;
            _progress?.Invoke(0, true);
            RemoteBufferPool.Release(buffer);
        }
        /// <summary>
        /// Writes the object to path through buffer while hashing it, and leaves the outcome in
        /// errno and errmsg instead of throwing; any exception becomes errno -1 with its message.
        /// </summary>
        void download(byte[] buffer)
        {
            bool partial = false;
            try
            {
                string dir = Path.GetDirectoryName(path);
                // A bare file name has no directory part, so it is rejected along with a null or
                // empty path.
                if (string.IsNullOrEmpty(dir))
                {
                    errno = -1;
                    errmsg = string.Format("saveFile[{0}] is null", path);
                    return ;
                }
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                var rotater = new FileRotate(path);
                // An existing file at path counts as already downloaded: nothing is fetched and
                // errno stays 0, so the attempt succeeds.
                if (!rotater.TryRotate())
                {
                    byteLoaded = 0;

                    string file = path;
                    // A new client is built for each attempt from the service's endpoint and
                    // credentials.
                    var client = new OssClient(_oss.endpoint, _oss.accessKeyId, _oss.accessKeySecret);
                    // The object key is read from the shared service at this moment, so a later
                    // SetName on the same service changes what a pending download fetches.
                    string objectKey=_oss.objectName;
                    var ossObject = client.GetObject(_oss.bucketName, objectKey);
                    partial = true;
                    // OpenOrCreate together with the SetLength(0) below truncates whatever an
                    // earlier write left in the file.
                    using (var fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        using (var stream = ossObject.Content)
                        {
                            fs.Seek(0, SeekOrigin.Begin);
                            fs.SetLength(0);
                            var md5 = System.Security.Cryptography.MD5.Create();

                            int readCount;
                            while ((readCount = stream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                // Abort returns here without touching errno; begin then leaves its
                                // retry loop because _aborted is set.
                                if (_aborted) return ;
                                fs.Write(buffer, 0, readCount);
                                byteLoaded += readCount;
                                md5.TransformBlock(buffer, 0, readCount, null, 0);

                                // The callback gets the size of this chunk, not the running total,
                                // and false means not finished.
                                _progress?.Invoke(readCount, false);
                            }

                            // An empty final block completes the MD5 over all the chunks already
                            // fed in.
                            md5.TransformFinalBlock(buffer, 0, 0);

                            HashCode vMd5 = (HashCode)md5.Hash;
                            md5.Clear();
                            if (vMd5 != this.hash)
                            {
                                errno = -1;

                                errmsg = string.Format("{0}.hash = {1}\r\n", file, vMd5) +
                                         string.Format("{0}.hash={1}", objectKey, this.hash);
                                return ;

                            }
                            fs.Close();
                            partial = false;
                            // Rotate has no effect, so the verified file simply stays at path.
                            rotater.Rotate();

                        }
                    }

                }
                return;
            } catch (Exception e)
            {
                errno = -1;
                errmsg = e.Message;
                return;
            }  finally
            {
                // Runs on every exit path, including the early returns for abort, bad path and
                // hash mismatch.
                if (partial)
                {
                    try { File.Delete(path); } catch (Exception) { }
                }
                done = true;
            }

        }

    }

    /// <summary>
    /// Downloads one object fully into memory on a worker thread and is driven from a coroutine.
    /// </summary>
    public class Oss_MemoryLoader : IRemoteMemoryLoader
    {
        public bool error { get; private set; }
        public bool fatal { get { return false; } }
        bool _cancel;
        bool _done;

        readonly Request _request;
        readonly Oss_Service _oss;

        public Oss_MemoryLoader(Request req, Oss_Service oss)
        {
            _request = req;
            _oss = oss;
            // byteLoaded and byteTotal have no setters, so progress stays at 0 of 1 for the whole
            // life of the loader.
            byteTotal = 1;
            byteLoaded = 0;
        }

        
        public long byteLoaded { get; }
        public long byteTotal { get; }
        public byte[] data { get; private set; }
        /// <summary>
        /// Decodes the whole data array as UTF-8; an empty array gives an empty string.
        /// </summary>
        public string text
        {
            get
            {
                if (data.Length <= 0)
                    return string.Empty;
                return System.Text.Encoding.UTF8.GetString(data, 0,data.Length);
            }
        }



        /// <summary>
        /// Waits one frame, starts download on a worker thread and polls _done once per frame.
        /// OnComplete is called with this loader only on success, and only if the request
        /// implements IRemoteRequest. On error nothing is signalled from here.
        /// </summary>
        public System.Collections.IEnumerator Start()
        {
            yield return null;

            ThreadSystem.Run(download);
            while (!_done) yield return null;
            if (!error)
            {
                var req = _request as IRemoteRequest;
                if (req != null)
                    req.OnComplete(this);
            }
        }

        void download()
        {
            try
            {
                var client = new OssClient(_oss.endpoint,_oss.accessKeyId, _oss.accessKeySecret);
                var obj=client.GetObject(_oss.bucketName, _oss.objectName);
                using (var ms = new MemoryStream())
                {
                    using (var stream = obj.Content)
                    {
                        var buffer = new byte[4096];
                        int readCount;
                        while ((readCount = stream.Read(buffer, 0, 4096)) != 0)
                        {
                            // Cancelling counts as an error, so Start signals nothing; the finally
                            // block still sets _done, so Start ends.
                            if (_cancel)
                            {
                                error = true;
                                return ;
                            }
                            ms.Write(buffer, 0, readCount);
                        }

                        data=new byte[ms.Length];
                        ms.Seek(0, SeekOrigin.Begin);
                         // Copies the collected bytes into an array of exactly the right size; a
                         // short read is raised as an exception and caught below.
                         var bytesCopied=ms.Read(data, 0, data.Length);
                         if (bytesCopied != ms.Length)
                         {
                             throw new Exception($"mem want:{ms.Length}, get:{bytesCopied}");
                         }
                        ms.Dispose();
                    }
                }
            }
            catch(Exception e)
            {
                pure.utils.debug.GlobalLogger.Error(e.Message);
                error = true;
            }
            finally
            {
                _done = true;
            }
        }
        /// <summary>
        /// Only asks download to stop at its next chunk; it does not wait for the thread.
        /// </summary>
        void IDisposable.Dispose()
        {
            _cancel = true;
        }

    }

    public class Oss_Setting : IStorageServiceConfig
    {
        public String endpoint;
        public String bucketName;
        public String accessKeyId;
        public String accessKeySecret;
        /// <summary>
        /// Nonzero switches every loader to plain HTTP, and then the four OSS fields may be empty.
        /// </summary>
        public int  byUrl;

        /// <summary>
        /// Returns null for a null node, or when byUrl is 0 and any of key id, secret, bucket or
        /// endpoint is empty; it logs the first missing field it finds.
        /// </summary>
        public static Oss_Setting TryParse(pure.utils.json.JsonNode oss)
        {
            if (oss == null) return null;
            Oss_Setting v = new Oss_Setting()
            {
                accessKeyId = oss["accessKeyId"],
                accessKeySecret = oss["accessKeySecret"],
                bucketName = oss["bucketName"],
                endpoint = oss["endpoint"],
                byUrl=oss["byUrl"],
            };
            if (string.IsNullOrEmpty(v.accessKeyId) && v.byUrl==0)
            {
                pure.utils.debug.GlobalLogger.Error("oss.accessKeyId is null");
                return null;
            }

            if (string.IsNullOrEmpty(v.accessKeySecret) && v.byUrl == 0)
            {
                pure.utils.debug.GlobalLogger.Error("oss.accessKeySecret is null");
                return null;
            }

            if (string.IsNullOrEmpty(v.bucketName) && v.byUrl == 0)
            {
                pure.utils.debug.GlobalLogger.Error("oss.bucketName is null");
                return null;
            }
            if (string.IsNullOrEmpty(v.endpoint) && v.byUrl == 0)
            {
                pure.utils.debug.GlobalLogger.Error("oss.endpoint is null");
                return null;
            }
            return v;
        }

        /// <summary>
        /// Each call builds a new service that reads this setting's fields live.
        /// </summary>
        public IStorageService GetService()
        {
            return new Oss_Service(this);
        }
    }
    /// <summary>
    /// Storage handle for requests: objectName is set through SetName and doubles as the unique id,
    /// and byUrl chooses between HTTP and OSS loaders.
    /// </summary>
    public class Oss_Service : IStorageService
    {
        readonly Oss_Setting _set;

        public string objectName;
        public int version;




        internal Oss_Service(Oss_Setting s)
        {
            this._set = s;
        }

        IRemoteMemoryLoader IStorageService.GetLoader(Request req)
        {
            if (byUrl != 0) return new Http_MemoryLoader(req);
            else return new Oss_MemoryLoader(req, this);
        }

        IRemoteFile IStorageService.GetFile(Req_File req)
        {
            if(byUrl!=0) return new HttpFile(req);
            return new Oss_File(req, this);
        }

        IRemoteFile IStorageService.GetAsset(Req_AssetFile req)
        {
            if (byUrl != 0) return new HttpAsset(req);
            return new Oss_Asset(req, this);
        }



        IRemoteFileLoader IStorageService.GetFileLoader(Req_File req)
        {
            if (byUrl != 0) return new Http_FileLoader().Set(req);
            return new Oss_FileLoader().Set(req, this);
        }

        IStorageService IStorageService.SetName(string val)
        {
            objectName = val;
            return this;
        }

        /// <summary>
        /// Returns this without storing the version.
        /// </summary>
        IStorageService IStorageService.SetVersion(long v)
        {

            return this;
        }

        string IStorageService.GetUniqueId()
        {
            return objectName;
        }

        public string endpoint => _set.endpoint;

        public string bucketName => _set.bucketName;

        public string accessKeyId => _set.accessKeyId;

        public string accessKeySecret => _set.accessKeySecret;

        public int byUrl => _set.byUrl;
    }

    /// <summary>
    /// TryRotate only reports whether the file exists, and Rotate does nothing.
    /// </summary>
    struct FileRotate
    {
        string _file;

        internal FileRotate(string f)
        {
            _file = f;
        }

        internal bool TryRotate()
        {
           return  System.IO.File.Exists(_file);
        }
        internal void Rotate() {  }
    }
}
