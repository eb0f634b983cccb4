/*
 * Request that downloads one asset file and, on success, marks the asset as stored locally.
 */
using System;
using pure.assetdb;

namespace pure.net
{
    public class Req_AssetFile : Request
    {
        public IFileAsset asset { get; }


        public Req_AssetFile(IFileAsset a , AssetDB db )
        {
            asset = a;
            _db = db;
            // The remote name is filePath and hashCode joined by a dot. The url appends it to the
            // resource root, and OSS storage receives it mapped through
            // RemoteAssetSite.ObjectName.
            string name =$"{a.filePath}.{a.hashCode}";
            url =RemoteAssetSite.ResourceRoot+ "/" + name;
            fileSize = a.fileSize;
            storage = RemoteAssetSite.GetStorage();
            if (storage != null)
            {
                storage.SetVersion(a.version).SetName(RemoteAssetSite.ObjectName(name));
            }

        }

        private Action<Req_AssetFile,LoadResult> _events;

        readonly AssetDB _db;
        /// <summary>
        /// Removing before adding keeps each listener registered only once.
        /// </summary>
        public void AddListener(Action<Req_AssetFile, LoadResult> act)
        {
            _events -= act;
            _events += act;
        }

        public void OnComplete()
        {
            // After this the asset is no longer Remote, so HttpAsset.Start completes later
            // requests for it without downloading.
            asset.storge = AssetStorge.Persist;
            _db.streamLoaded++ ;
           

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

        public override ILoadRunner CreateRunner()
        {
            if (storage == null)
            {
                return new HttpAsset(this).AppendVesion();
            }
            return storage.GetAsset(this);
        }

    }
}
