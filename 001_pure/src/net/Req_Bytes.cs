/*
 * Memory request whose asset is the loader's raw bytes. From builds a LoadCache request for an
 * asset and passes the storage the plain name, not RemoteAssetSite.ObjectName(name).
 */
using pure.assetdb;

namespace pure.net
{
    public  class Req_Bytes : RequestHttp<byte[], Req_Bytes>
    {
        public override void OnComplete(IRemoteMemoryLoader loader)
        {
            asset= loader.data;
            OnComplete();
        }


       public static Req_Bytes From(IFileAsset a)
        {
            string name = $"{a.filePath}.{a.hashCode}";
            var v = new Req_Bytes()
            {
                url =  RemoteAssetSite.ResourceRoot+ "/" + name,
                mode = LoadMode.LoadCache,
                storage = RemoteAssetSite.GetStorage()
            };
            if (v.storage != null)
                v.storage.SetVersion(a.version).SetName(name);
            return v;
        }
    }
}
