/*
 * Component that holds one machine asset path, limited to one per GameObject.
 */
using pure.refactor;
using UnityEngine;
namespace game.mono.ai
{
    [DisallowMultipleComponent]
    public abstract class ServerMachineAsset_Dll : MonoBehaviour
    {
        [Asset("machine")] public string fileURL = string.Empty;
    }
}
