/*
 * Sets listed navigation triangles to onMode while enabled and offMode when disabled. Enabling
 * starts a coroutine that waits for the navigator's scene and then sets each triangle; disabling
 * stops that coroutine and sets each triangle to offMode at once if the scene exists. Nothing
 * happens when no navigator is assigned.
 */
using System.Collections;
using game.physic;
using pure.physic;
using pure.refactor;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class NavTriangleUpdator_Dll : MonoBehaviour
    {
        public Navigator_Dll navigator;
        [EnumDescriptor]public TerrainMode onMode;
        [EnumDescriptor]public TerrainMode offMode;

        public int[] triangles = new int[0];
        private Coroutine set_on_routine;
        protected void OnEnable()
        {
            set_on_routine = StartCoroutine(set_on());
        }

        private System.Collections.IEnumerator set_on()
        {
            if (!navigator)
                yield break;
            // Polls every frame until the navigator has a scene.
            while (navigator.navScene == null)
                yield return null;
            for (var i = 0; i < this.triangles.Length; i++)
            {
                this.navigator.navScene.SetTerrainMode(this.triangles[i], this.onMode);
            }
        }

        private void set_off()
        {
            if (!navigator) return;
            var scene = this.navigator.navScene;
            // If the scene does not exist yet, the triangles are left unchanged.
            if (null == scene) return;
            for (var i = 0; i < this.triangles.Length; i++)
            {
                scene.SetTerrainMode(this.triangles[i], this.offMode);
            }
        }

        protected void OnDisable()
        {
            // A pending enable is stopped first, so it cannot set onMode after the object was
            // disabled.
            if (set_on_routine != null)
            {
                StopCoroutine(set_on_routine);
                set_on_routine = null;
            }
            this.set_off();
        }
    }
}
