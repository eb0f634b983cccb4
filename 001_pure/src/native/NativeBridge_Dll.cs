/*
 * Parses each string passed to Call as JSON and hands it to NativeManager.OnReply.
 */
using UnityEngine;

namespace pure.native
{
    public abstract class NativeBridge_Dll : MonoBehaviour
    {
        public void Call(string arg)
        {
            NativeManager.OnReply(pure.utils.json.Json.Parse(arg));
        }
    }
}
