/*
 * Switches the terrain mode of a set of navigation triangles as the object is enabled and
 * disabled. With activeAsAwake set, Awake and OnEnable request onMode, deferred until the nav
 * scene exists, and OnDisable applies offMode immediately. The deferred work runs as a coroutine
 * on nav, so it is not stopped when this object is disabled.
 */
using System.Collections;
using game.manager;
using game.mono.area;
using game.physic;
using pure.physic;
using pure.refactor;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class NavSwitcher_Dll : MonoBehaviour
    {
        public NavBase nav;
        public EventArea_Dll area;
        public bool activeAsAwake;

        [EnumDescriptor]public TerrainMode onMode;
        [EnumDescriptor]public TerrainMode offMode;

        public int[] triangles = new int[0];

        public NavScene navScene
        {
            get
            {
                // Null when no nav is assigned or it has no scene yet.
                if (!nav) return null;
                return nav.navScene;
            }
        }
        
        private Coroutine _process;
        /// <summary>
        /// Last requested mode, used to skip repeated requests.
        /// </summary>
        private TerrainMode _current;

        protected void Awake()
        {
            if (activeAsAwake)
            {
                // At Awake the object may be inactive, in which case offMode is requested instead.
                set_to(isActiveAndEnabled ? onMode : offMode, false);
            }
        }

        protected void OnEnable()
        {
            if (activeAsAwake)
            {
                set_to(onMode, false);
            }
        }

        private void set_to(TerrainMode mode, bool imediately)
        {
            if(!nav) return;
            // A request equal to the last one does nothing; _current starts at the enum's default
            // value.
            if (_current == mode) return;
            // A pending deferred switch is stopped, so it cannot override this newer mode.
            if (null != _process) nav.StopCoroutine(_process);
            _current = mode;
            if (imediately)
            {
                set_scene(mode);
                return;
            }

            _process = nav.StartCoroutine(this.set_process(mode));
        }

        private void set_scene(TerrainMode mode)
        {
            // Without a scene nothing is applied, and the mode is not retried.
            if (nav == null || nav.navScene == null) return;
            navScene.SetTerrainMode(this.triangles,this.triangles.Length,mode);
        }

        /// <summary>
        /// Applies a mode directly, without updating the last requested mode or cancelling a
        /// pending switch.
        /// </summary>
        public void SetScene(TerrainMode mode)
        {
            set_scene(mode);
        }

        private IEnumerator set_process(TerrainMode mode)
        {
            this._current = mode;
            // Waits frame by frame until the nav scene exists.
            while (this.navScene == null)
                yield return null;
            set_scene(mode);
            this._process = null;
        }

        protected void OnDisable()
        {
            if (this.activeAsAwake)
            {
                this.set_to(this.offMode, true);
            }
        }
    }
}
