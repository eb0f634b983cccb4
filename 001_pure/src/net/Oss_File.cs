/*
 * Adapts an OSS file loader to the IRemoteFile runner for two request types. Each constructor
 * binds the loader to its request and service. Start reports the start, polls the loader once per
 * frame while reporting progress, and ends with OnComplete, or with OnError and a logged message.
 * error means a nonzero errno, and fatal is false for both types.
 */
using System.Collections;
using pure.assetdb;
using pure.utils.debug;

namespace pure.net
{
    public class Oss_Asset : IRemoteFile
    {
        readonly Req_AssetFile _request;
        readonly Oss_FileLoader _loader = new Oss_FileLoader();

        public Oss_Asset(Req_AssetFile req, Oss_Service oss)
        {
            _request = req;
            _loader.Set(req, oss);
        }

        public bool fatal { get { return false; } }
        public bool error { get { return _loader.errno != 0; } }
        public long byteLoaded { get { return _loader.byteLoaded; } }
        public long byteTotal { get { return _loader.byteTotal; } }

        public IEnumerator Start()
        {
            // Assets not kept in remote storage complete at once with no download. MarkDone is
            // called so the loader also counts as done.
            if (_request.asset.storge != AssetStorge.Remote)
            {
                _request.OnComplete();
                _loader.MarkDone();
                yield break;
            }
            _request.OnStart(_loader.byteTotal);
            _loader.Load();
            while (!_loader.done)
            {
                _request.OnProgress(_loader.byteLoaded, _loader.byteTotal);
                yield return null;
            }
            // The loop exits without reporting once the loader is done, so this final call
            // delivers the last byte counts.
            _request.OnProgress(_loader.byteLoaded, _loader.byteTotal);
            if (error)
            {
                _request.OnError();
                GlobalLogger.Error(_loader.errmsg);
            }
            else
                _request.OnComplete();
        }

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Oss_File : IRemoteFile
    {
        readonly Req_File _request;
        readonly Oss_FileLoader _loader = new Oss_FileLoader();

        public Oss_File(Req_File req, Oss_Service oss)
        {
            _request = req;
            _loader.Set(req, oss);
        }

        public bool fatal { get { return false; } }
        public bool error { get { return _loader.errno != 0; } }
        public long byteLoaded { get { return _loader.byteLoaded; } }
        public long byteTotal { get { return _loader.byteTotal; } }

        public IEnumerator Start()
        {
            // Unlike Oss_Asset, there is no storage check; every Start downloads.
            _request.OnStart(_loader.byteTotal);
            _loader.Load();
            while (!_loader.done)
            {
                _request.OnProgress(_loader.byteLoaded, _loader.byteTotal);
                yield return null;
            }
            // The final report after the loop carries the last byte counts.
            _request.OnProgress(_loader.byteLoaded, _loader.byteTotal);
            if (error)
            {
                _request.OnError();
                GlobalLogger.Error(_loader.errmsg);
            }
            else
                _request.OnComplete();
        }

        public void Dispose()
        {
        }
    }
}
