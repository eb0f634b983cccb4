/*
 * Spawns one copy of prefab at Start under the long-lived root object and moves it every frame to
 * the followed target's position, or to the origin when nothing is followed. The copy is destroyed
 * with this component.
 */
using game.manager;
using game.physic;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class SoloPlayerFollower_Dll : MonoBehaviour
    {
        public GameObject prefab;
        private GameObject _go;

        protected void Start()
        {
            if (prefab)
            {
                _go = Instantiate(prefab);
                _go.SetActive(true);
                _go.transform.SetParent(GameObjectUtils.longLiveObject.transform);
            }
        }

        protected void Update()
        {
            if (_go)
            {
                IMovable movable = SceneCenter.followTarget;
                _go.transform.position = movable != null ? movable.position : Vector3.zero;
            }
        }

        protected void OnDestroy()
        {
            if (_go)
            {
                Destroy(_go);
            }
        }
    }
}
