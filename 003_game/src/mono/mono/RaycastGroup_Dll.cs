/*
 * Empty abstract MonoBehaviour base that declares no fields or methods of its own.
 */
using game.manager;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class RaycastGroup_Dll : MonoBehaviour
    {
    }
}
