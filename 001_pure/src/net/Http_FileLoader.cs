/*
 * Downloads one file over HTTP on a worker, writing it to a save path while hashing it, and keeps
 * it only when its MD5 matches the expected hash. Set fills url, path, hash and size from a
 * request and must come before Load, which hands begin to ThreadSystem according to the thread
 * policy. begin repeats download up to the retry count with one pooled buffer, then sets done and
 * fires the progress callback with a finished flag once. errno and errmsg describe how the last
 * attempt ended.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using pure.assetdb;
using pure.database;
using pure.utils.fileTools;
using pure.utils.mathTools;
using pure.utils.task;
using Debug = UnityEngine.Debug;

namespace pure.net
{
    public class Http_FileLoader : IRemoteFileLoader
    {
        /// <summary>
        /// The number of download attempts; it stays 1 unless RetryCount changes it.
        /// </summary>
        private int _retry = 1;
        public string url;
        public HashCode hash;
        public long byteLoaded;
        public long byteTotal;
        public string path;
        private ProgressCallback _progress;
        /// <summary>
        /// Set by Abort; begin stops retrying once it is set, and the read loop checks it before
        /// writing each chunk.
        /// </summary>
        private bool _aborted;
        private LoadThreadPolicy _policy;

        /// <summary>
        /// 0: success
        /// -1: error
        /// </summary>
        public int errno
        {
            get; private set;
        }

        public string errmsg
        {
            get; private set;
        }

        public void MarkDone()
        {
            done = true;
        }

        public bool done
        {
            get; private set;
        }

        void IRemoteFileLoader.RetryCount(int v)
        {
            _retry = v;
        }

        void IRemoteFileLoader.Abort()
        {
            _aborted = true;
        }

        void IRemoteFileLoader.SetThreadPolicy(LoadThreadPolicy p)
        {
            _policy = p;
        }

        public Http_FileLoader Set(Req_File req)
        {
            url = req.url;
            path = req.saveFile;
            hash = req.fileHashCode;
            byteTotal = req.fileSize;
            return this;
        }

        public Http_FileLoader Set(Req_AssetFile req)
        {
            IFileAsset asset = req.asset;
            url = req.url;
            // For example, filePath ui/main with hash h is saved to cacheRoot/ui/main.h.
            path = string.Format("{0}/{1}.{2}", HotfixDll.cacheRoot, asset.filePath, asset.hashCode);
            hash = asset.hashCode;
            byteTotal = asset.fileSize;
            return this;
        }

        public void Load()
        {
            // Pooling goes through ThreadSystem.Run, and any other policy goes through RunClean.
            if (_policy == LoadThreadPolicy.Pooling)
            {
                ThreadSystem.Run(begin);
            }
            else
            {
                ThreadSystem.RunClean(begin);
            }
        }

        public void SetProgress(ProgressCallback cb)
        {
            _progress = cb;
        }

        private void begin()
        {
            // The same pooled buffer serves every attempt and goes back to the pool after the
            // final callback.
            byte[] buffer = RemoteBufferPool.Obtain();
            for (int i = 0; i < _retry; i++)
            {
                // Each attempt starts from a clean state, so a success after a failure reports
                // errno 0 and no message.
                done = false;
                errno = 0;
                errmsg = string.Empty;
                download(buffer);
                // Stops on success or on abort; any other failure is retried while attempts
                // remain.
                if (errno == 0 || _aborted)
                {
                    break;
                }
            }

            // Set once, after the last attempt.
            done = true;

            // The callback gets zero bytes and true to signal the end, after done is already set.
            _progress?.Invoke(0, true);
            RemoteBufferPool.Release(buffer);
        }

        private void download(byte[] buffer)
        {
            HttpWebRequest http = null;
            WebResponse res = null;
            bool partial = false;
            try
            {
                string root = Path.GetDirectoryName(path);
                // A path with no directory part, such as a bare file name, fails at once.
                if (string.IsNullOrEmpty(root))
                {
                    errno = -1;
                    errmsg = String.Format("saveFile[{0}] is null", path);
                    return;
                }

                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }

                FileRotate bakgroundFile = new FileRotate(path);
                // When TryRotate reports true, the attempt ends with errno 0, so begin treats it
                // as a success and downloads nothing.
                if (bakgroundFile.TryRotate())
                {
                    return;
                }

                string s_uri = url;
                string s_file = path;

                // A size of 0 means the size is unknown: a HEAD request reads Content-Length, and
                // a missing length, reported as -1, fails the attempt.
                if (byteTotal == 0)
                {
                    var length = get_filelength(s_uri);
                    if (length < 0)
                    {
                        errno = -1;
                        errmsg = String.Format("url[{0}] has no Content-Length", s_uri);
                        return;
                    }

                    byteTotal = length;
                }

                byteLoaded = 0;
                // byteLoaded was just reset, so this returns without error only for a size of 0 or
                // less.
                if (byteLoaded >= byteTotal)
                {
                    return;
                }

                http = ServerTools.CreateRequest(s_uri);
                res = http.GetResponse();
                // From here on, finally deletes the file at path unless the download has been
                // verified; an exception also leaves partial set.
                partial = true;

                using (FileStream fs = new FileStream(s_file, FileMode.OpenOrCreate, FileAccess.Write))
                using (Stream s = res.GetResponseStream())
                {
                    if (s == null)
                    {
                        errno = -1;
                        errmsg = "HttpWebRequest.GetResponseStream() Fail";
                        return;
                    }

                    // Any existing content is discarded, so the file holds only this response.
                    fs.Seek(0, SeekOrigin.Begin);
                    fs.SetLength(0);

                    MD5 md5 = MD5.Create();
                    int readNum;
                    while ((readNum = s.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        if (_aborted)
                        {
                            errno = -1;
                            errmsg = "Aborted";
                            break;
                        }

                        fs.Write(buffer, 0, readNum);
                        // The hash is fed chunk by chunk, so the whole file never needs to be in
                        // memory.
                        md5.TransformBlock(buffer, 0, readNum, null, 0);
                        byteLoaded += readNum;
                        _progress?.Invoke(readNum, false);
                    }

                    // A zero-length final block completes the hash so that Hash can be read.
                    md5.TransformFinalBlock(buffer, 0, 0);
                    HashCode copy = (HashCode)md5.Hash;
                    md5.Clear();

                    s.Close();
                    // On a mismatch the written file is deleted when the attempt ends.
                    if (copy != hash)
                    {
                        errno = -1;
                        errmsg = string.Format("src:{0}.hash={1}\r\n:dst:{2}.hash={3}", s_uri, hash, s_file, copy);
                        return;
                    }

                    fs.Close();
                    // Cleared before rotating, so finally keeps the verified file.
                    partial = false;
                    new FileRotate(path).Rotate();
                }
            }
            catch (Exception e)
            {
                errno = -1;
                // Any exception, including one from the HEAD request, ends the attempt with errno
                // -1 and puts the URL and the byte count in the message.
                errmsg = "File Aysn Error: url=" + url + "\r\n" + string.Format("totalLength={0}\r\n", byteLoaded) + string.Format("message={0}", e);
            }
            finally
            {
                // Aborting the request and closing the response release the connection whether or
                // not the attempt worked.
                if (http != null)
                {
                    http.Abort();
                }

                if (res != null)
                {
                    res.Close();
                }

                if (partial)
                {
                    try { File.Delete(path); } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Sends a HEAD request and returns its ContentLength; any exception passes up to
        /// download's catch.
        /// </summary>
        private static long get_filelength(string url)
        {
            long length;

            HttpWebRequest http = null;
            WebResponse res = null;
            try
            {
                http = ServerTools.CreateRequest(url);
                http.Method = "HEAD";
                res = http.GetResponse();
                length = res.ContentLength;
            }
            finally
            {
                if (http != null)
                {
                    http.Abort();
                }

                if (res != null)
                {
                    res.Close();
                }
            }

            return length;
        }
    }
}
