/*
 * While enabled, turns this object toward the scene camera on every main-thread scene tick, using
 * Camera.main when SceneCenter.mainCamera is null.
 */
using game.manager;
using pure.ticker;
using UnityEngine;

namespace game.mono.misc
{
    public abstract class LookAt_Dll : MonoBehaviour, ITicker
    {
        protected void OnEnable()
        {
            GameTicker.mainThreadSceneLife.Add(this);
        }

        public void Tick(double now)
        {
            Camera cam = SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.main;
            transform.LookAt(cam.transform);
        }

        protected void OnDisable()
        {
            GameTicker.mainThreadSceneLife.Remove(this);
        }
    }
}
