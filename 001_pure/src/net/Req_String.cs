/*
 * Stores the loader's decoded text as the asset and reports success.
 */
using UnityEngine;

namespace pure.net
{
    public  class Req_String : RequestHttp<string,Req_String >
    {

        public override void OnComplete(IRemoteMemoryLoader loader)
        {
            this.asset = loader.text;
            OnComplete();
        }
    }
}
