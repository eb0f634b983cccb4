/*
 * Tags a GameObject's root as a scene, place or UI root; at most one per object.
 */
using UnityEngine;

namespace game.mono.mono
{
    [DisallowMultipleComponent]
    public abstract class SceneRoot_Dll : MonoBehaviour
    {
        public enum SceneType
        {
            Scene,
            Place,
            UI,
        }
        public SceneType type;
    }
}
