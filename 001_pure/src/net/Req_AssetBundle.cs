/*
 * Request for an AssetBundle: CreateRunner uses the static runnerFactory when one is set and a
 * BundleLoader otherwise. OnComplete stores the bundle before signalling success.
 */
using UnityEngine;
using pure.assetdb;

namespace pure.net
{
    public  class Req_AssetBundle : Request<AssetBundle,Req_AssetBundle>
    {
        public delegate ILoadRunner RunnerCreateCallBack(Req_AssetBundle req);

        public static RunnerCreateCallBack runnerFactory;
        public Asset_Bundle source;

        public void OnComplete(AssetBundle bundle)
        {
            this.asset = bundle;
            OnComplete();
        }
        public override ILoadRunner CreateRunner()
        {
            if (runnerFactory != null)
                return runnerFactory(this);
            return new BundleLoader(this);
        }
    }
}
