/*
 * Runs a scripted scene action on an entity and lets other code find and drive a running plot by
 * its id. Awake registers the component in a static id map. Play checks its preconditions and
 * starts play_go, which wraps the action's control root in an Aux_SceneTreeRunner, records it in
 * runner_map, attaches it to the entity and polls each frame until it reports Done. Afterwards the
 * runner is detached, any scene lock taken for a non-None mode is released, and the optional Lua
 * callback is completed and disposed. Both maps are emptied when EntityManager fires its clear
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.scenetree;
using game.manager;
using game.mono.ai;
using game.scene;
using pure.lua;
using pure.stateMachine;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class Plot_Dll : MonoBehaviour, IControlBlocker
    {
        /// <summary>
        /// The last instance to wake with a given plotId replaces any earlier one.
        /// </summary>
        private static Dictionary<int, Plot_Dll> map = new Dictionary<int, Plot_Dll>();
        /// <summary>
        /// Holds only the runners of plots that are still playing; QuickComplete and ProcessNext
        /// look them up here.
        /// </summary>
        private static readonly Dictionary<int, Aux_SceneTreeRunner> runner_map = new Dictionary<int, Aux_SceneTreeRunner>();

        public SceneSpecialMode mode;
        public int plotId;
        public bool canProcess = true;
        public bool canQuick;
        public SceneActData_Dll action;

        private bool _playing;
        private ILuaActionCallBack _call;
        public static bool TryGet(int id, out Plot_Dll plot)
        {
            return map.TryGetValue(id, out plot);
        }

        /// <summary>
        /// Returns false when no runner is registered under id, which means nothing with that
        /// plotId is playing.
        /// </summary>
        public static bool QuickComplete(int id)
        {
            Aux_SceneTreeRunner runner;
            if(runner_map.TryGetValue(id, out runner))
            {
                runner.QuickComplete();
                return true;
            }
            return false;
        }

        public static bool ProcessNext(int id)
        {
            Aux_SceneTreeRunner runner;
            if (runner_map.TryGetValue(id, out runner))
            {
                runner.ProcessNext();
                return true;
            }
            return false;
        }

        private static void clear()
        {
            map.Clear();
            runner_map.Clear();
        }

        static Plot_Dll()
        {
            EntityManager.ClearCallback += clear;
        }

        /// <summary>
        /// Lets SceneManager read which special mode this plot locks the scene into.
        /// </summary>
        SceneSpecialMode IControlBlocker.sceneMode { get { return mode; } }

        public void Play(IModelEntity entity)
        {
            Play(entity, null);
        }

        public void Play(IModelEntity entity, ILuaActionCallBack call)
        {
            if (_playing)
            {
                Debug.LogError(string.Format("plot {0} has is running", plotId));
                return;
            }
            if (!action)
            {
                Debug.LogError(string.Format("plot {0} has no action", plotId));
                return;
            }
            var src = action.GetControl();
            if (src == null)
            {
                Debug.LogError(string.Format("plot {0} has no action", plotId));
                return;
            }
            // Unity runs a coroutine up to its first yield inside StartCoroutine, so _playing is
            // already true when Play returns and a second Play call is rejected.
            StartCoroutine(play_go(entity, src, call));
        }

        public bool Done()
        {
            return _playing == false;
        }

        private IEnumerator play_go(IComplexEntity entity, SceneActRoot src, ILuaActionCallBack call)
        {
            if(mode != SceneSpecialMode.None)
            {
                SceneManager.AddLocker(this);
            }
            _playing = true;
            _call = call;
            var runner = new Aux_SceneTreeRunner(src);
            runner.SetPlot(this);
            // If another plot with the same id has already registered a runner, that runner stays,
            // and this one is reachable only through the entity.
            if (!runner_map.ContainsKey(plotId))
            {
                runner_map.Add(plotId, runner);
            }
            entity.Attach(runner);
            while (!runner.Done)
            {
                yield return null;
            }
            if(runner_map.ContainsKey(plotId))
            {
                runner_map.Remove(plotId);
            }
            entity.Detach(runner);
            if (mode != SceneSpecialMode.None)
            {
                SceneManager.RemoveLocker(this);
            }
            _playing = false;
            _call = null;
            // Uses the local call because _call has already been cleared; Dispose runs even if
            // onComplete throws.
            if(call != null)
            {
                try
                {
                    call.onComplete();
                }
                finally
                {
                    call.Dispose();
                }
            }
        }

        protected void Awake()
        {
            if(map.ContainsKey(plotId))
            {
                map[plotId] = this;
                return;
            }
            map.Add(plotId, this);
        }

        /// <summary>
        /// Destroying the component stops its coroutines, so play_go never reaches its own cleanup.
        /// This method releases the lock instead and disposes a pending callback without calling
        /// onComplete.
        /// </summary>
        protected void OnDestroy()
        {
            Aux_SceneTreeRunner runner;
            if (_playing)
            {
                if (mode != SceneSpecialMode.None)
                {
                    SceneManager.RemoveLocker(this);
                }
                _playing = false;
                if (_call != null)
                {
                    var pending = _call;
                    _call = null;
                    pending.Dispose();
                }
            }
            // Only the instance currently held in the map removes the entries, so destroying a
            // replaced duplicate leaves the newer plot registered.
            if (map.ContainsKey(plotId) && map[plotId] == this)
            {
                map.Remove(plotId);
                if (runner_map.TryGetValue(plotId, out runner))
                {
                    runner.entity.Detach(runner);
                    runner_map.Remove(plotId);
                }
            }
        }
    }
}
