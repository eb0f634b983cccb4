/*
 * Request that downloads a file to a save path, carrying the MD5 that the file loaders check
 * against.
 */
using System;
using pure.assetdb;
using pure.utils.mathTools;

namespace pure.net
{
    public  class Req_File : Request
    {
        public HashCode fileHashCode { get; }
        public readonly string saveFile;

      
        /// <summary>
        /// Only the save path and hash are set here; url, size and storage are left to the caller.
        /// </summary>
        public Req_File(string file,HashCode hash)
        {
            saveFile = file;
            fileHashCode = hash;
           

        }
        /// <summary>
        /// Saves under HotfixDll.cacheRoot as filePath.hashCode, and sets url, size and storage
        /// from the asset.
        /// </summary>
        public Req_File( IFileAsset a)
        {
            string name = $"{a.filePath}.{a.hashCode}";
            string file= HotfixDll.cacheRoot+"/"+ name;
            this.saveFile =file;
           
            url = RemoteAssetSite.ResourceRoot+ "/" + name;
            fileSize = a.fileSize;
            storage = RemoteAssetSite.GetStorage();
            if (storage != null)
            {
                storage.SetVersion(a.version).SetName(RemoteAssetSite.ObjectName(name));
            }
        }

        /// <summary>
        /// Returns a bare loader without the coroutine wrapper, so the caller must call Load and
        /// poll done itself.
        /// </summary>
        public IRemoteFileLoader DirectLoader()
        {
            if (storage != null)
                return storage.GetFileLoader(this);
            return new Http_FileLoader().Set(this);

        }

        private Action<Req_File,LoadResult> _events;
        public void AddListener(Action<Req_File,LoadResult> act)
        {
            _events -= act;
            _events += act;
        }

        
        

        public void OnComplete()
        {
          
            // Listeners run before isDone is set.
            _events?.Invoke(this,LoadResult.OK);
            isDone = true;
            
        }

        public override void OnError()
        {
            isDone = true;
            error = true;
            _events?.Invoke(this, LoadResult.Error);
        }

        public override void Dispose()
        {
           
            _events = null;
            base.Dispose();
        }

        /// <summary>
        /// Without storage the HTTP wrapper is used; otherwise the storage chooses OSS or HTTP.
        /// </summary>
        public override ILoadRunner CreateRunner()
        {
            if (storage == null)
            {
                return new HttpFile(this).AppendVesion();
            }
            return storage.GetFile(this);
        }


    }
}
