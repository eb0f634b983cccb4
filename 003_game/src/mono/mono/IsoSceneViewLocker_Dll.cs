/*
 * Component with no members of its own.
 */
using UnityEngine;

namespace game.mono.mono
{
    public abstract class IsoSceneViewLocker_Dll : MonoBehaviour
    {
    }
}
