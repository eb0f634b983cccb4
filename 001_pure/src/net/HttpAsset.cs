/*
 * Runs an Http_FileLoader download as a coroutine for either an asset request or a plain file
 * request, relaying progress and the final outcome to the request. Start calls OnStart and starts
 * the loader, then reports byteLoaded and byteTotal every frame until the loader's done flag is
 * set. It finally calls OnError with a logged message, or OnComplete. error is read straight from
 * the loader's errno, so it only has meaning after done.
 */
using System.Collections;


using UnityEngine;
using pure.assetdb;
using pure.utils.debug;

namespace pure.net
{
    public class HttpAsset : IRemoteFile
    {
        readonly Req_AssetFile _request;
        public bool fatal { get { return false; } }
      
        public bool error
        {
            get
            {
                return _loader.errno != 0;
            }          
        }

        readonly Http_FileLoader _loader = new Http_FileLoader();
        public HttpAsset(Req_AssetFile req)
        {
            _request = req;
            _loader.Set(req);
                        
        }

        /// <summary>
        /// Returns this unchanged.
        /// </summary>
        public HttpAsset AppendVesion()
        {
            return this;
        }

        public long byteLoaded { get { return _loader.byteLoaded; } }
        public long byteTotal { get { return _loader.byteTotal; } }

        public IEnumerator Start()
        {
            // Assets not marked Remote are completed at once without downloading; MarkDone sets
            // the loader's done flag so pollers see it finished.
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
            // One more report after the loop passes on the bytes counted between the last poll and
            // completion.
            _request.OnProgress(_loader.byteLoaded, _loader.byteTotal);
            if (error)
            {
                _request.OnError();
                GlobalLogger.Error(_loader.errmsg);
            }else
                _request.OnComplete();
        }

      

        void System.IDisposable.Dispose()
        {
           
        }
    }


    public class HttpFile : IRemoteFile
    {
        readonly Req_File _request;

        public bool fatal { get { return false; } }

        public bool error
        {
            get
            {
                return _loader.errno != 0;
            }
        }

        readonly Http_FileLoader _loader = new Http_FileLoader();
        public HttpFile(Req_File req)
        {
            _request = req;
            _loader.Set(req);
           
        }

        public HttpFile AppendVesion()
        {
            return this;
        }

        public long byteLoaded { get { return _loader.byteLoaded; } }
        public long byteTotal { get { return _loader.byteTotal; } }

        /// <summary>
        /// Same flow as HttpAsset.Start except there is no storage check, so a file request always
        /// downloads.
        /// </summary>
        public IEnumerator Start()
        {
            _request.OnStart(_loader.byteTotal);
            _loader.Load();
            while (!_loader.done)
            {
                _request.OnProgress(_loader.byteLoaded, _loader.byteTotal);
                yield return null;
            }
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
