/*
 * Streams animation clips into AnimatorOverrideController slots on demand. Add finds or creates a
 * RuntimeController per controller name, and that controller keeps one RuntimeState per clip key.
 * A state loads its clip either at once or through a coroutine, then writes it into the controller
 * slot named after the clip. Update must run every frame: it steps pending loads, drops
 * controllers whose Unity object is gone and, every 30 seconds, unloads clips unused for 600
 * seconds. The whole cache is emptied when EntityManager raises ClearCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.manager;
using pure.stateMachine;
using pure.utils.task;
using UnityEngine;
using pure.assetdb;
using pure.utils;
using pure.utils.animation;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.memory;
namespace game.asset
{
    public static class AnimatorManager
    {
        /// <summary>
        /// Chooses the loading path in RuntimeState.Enter: Read picks the coroutine load, and any
        /// other value picks the immediate read.
        /// </summary>
        public static AssetLoadMethod loadMethod = AssetLoadMethod.Load;
        private const float CHECK_INTERVAL = 30;
        private const float DEAD = 600f;
        private static Dictionary<string, RuntimeController> runtimeCache = new Dictionary<string, RuntimeController>();

        static AnimatorManager()
        {
            // Removing the handler before adding it keeps a single subscription.
            EntityManager.ClearCallback -= runtimeCache.Clear;
            EntityManager.ClearCallback += runtimeCache.Clear;
        }

        public static AnimationClip GetClip(AnimatorOverrideController ctrl, int name)
        {
            // Looks up by controller name, then by clip key; returns null if either is unknown or
            // the clip is unloaded.
            if (runtimeCache.TryGetValue(ctrl.name, out var r))
            {
                return r.GetClip(name);
            }
            return null;
        } 

        public static void Update()
        {
            // Uses unscaled time, so timeScale changes do not affect load or sweep timing.
            var now = Time.unscaledTime;
            using (var removes = new RecycleListVO<RuntimeController>())
            {
                var list = removes.list;
                foreach (var pair in runtimeCache)
                {
                    var it = pair.Value;
                    if (it.controller)
                    {
                        it.OnTick(now);
                    }
                    else
                    {
                        // Destroyed controllers are collected first and removed after the loop,
                        // because the dictionary cannot change while it is being enumerated.
                        it.Dispose();
                        list.Add(it);
                    }
                }
                for (var i = 0; i < list.Count; i++)
                {
                    runtimeCache.Remove(list[i].name);
                }
            }
        }

        public static ICoTask Add(Animator animator, IAnimClipInfo info)
        {
            var ctrl = animator.runtimeAnimatorController as AnimatorOverrideController;
            // Only override controllers have replaceable slots; anything else is logged and yields
            // null.
            if (!ctrl)
            {
                var ctrlName = animator.runtimeAnimatorController ? animator.runtimeAnimatorController.name : "Null";
                GlobalLogger.Error($"{animator.name} controller {ctrlName} is not AnimatorOverrideController");
                return null;
            }
            if (!runtimeCache.TryGetValue(ctrl.name, out var r))
            {
                r = new RuntimeController(ctrl);
                runtimeCache.Add(r.name, r);
            }
            return r.Enter(info);
        }
        
        private class RuntimeController
        {
            internal readonly AnimatorOverrideController controller;
            private readonly Dictionary<int, RuntimeState> _states = new Dictionary<int, RuntimeState>();
            private readonly List<RuntimeState> _loadings = new List<RuntimeState>();
            private RuntimeState _previous;
            /// <summary>
            /// Starts at 0, so the first sweep runs once unscaled time reaches 30; for example, at
            /// now 45 a sweep runs and the next one is due at 75.
            /// </summary>
            private float _checkTime;

            internal string name { get; }

            internal RuntimeController(AnimatorOverrideController c)
            {
                controller = c;
                name = c.name;
            }

            internal void OnTick(float now)
            {
                // Walks backwards so RemoveAt does not skip the element after a finished load.
                for (var i = _loadings.Count - 1; i >= 0; i--)
                {
                    if (!_loadings[i].MoveNext())
                    {
                        _loadings.RemoveAt(i);
                    }
                }

                if (now - _checkTime < CHECK_INTERVAL)
                {
                    return;
                }

                _checkTime = now;
                foreach (var it in _states.Values)
                {
                    it.UnloadRedundant(now);
                }
            }

            internal ICoTask Enter(IAnimClipInfo info)
            {
                var stateHash = info.GetAnimKey();
                if (!_states.TryGetValue(stateHash, out var r))
                {
                    r = new RuntimeState(controller, info);
                    _states.Add(stateHash, r);
                }
                r.Enter();
                // MoveNext runs the first step of a coroutine load and returns true only while the
                // load is still pending; immediate reads leave no coroutine, so they never enter
                // this branch.
                if (r.clip == null && r.MoveNext())
                {
                    // 复用之前的动作想要在自己load出来前播一会儿，后面再替换
                    if (_previous != null && _previous.clip != null)
                    {
                        controller[r.name] = _previous.clip;
                    }
                    if (!_loadings.Contains(r))
                    {
                        _loadings.Add(r);
                    }
                }
                // Follow-up clips are started too; _previous is then set so the next pending clip
                // can borrow this one.
                load_extras(info.GetFollows());
                _previous = r;
                return r;
            }

            internal AnimationClip GetClip(int clip)
            {
                return _states.TryGetValue(clip, out var s) ? s.clip : null;
            }

            private void load_extras(IList<AssetPtr> extras)
            {
                if (extras == null || extras.Count == 0)
                {
                    return;
                }
                for (var i = 0; i < extras.Count; i++)
                {
                    var it = extras[i];
                    var name = FileTools.GetFileName(it.file);
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    // Extras are keyed by the hash of their file name and use that name as the
                    // slot name.
                    var hash = AnimatorType.GetHash(name);
                    // Existing states are skipped entirely, so a known extra is not re-entered and
                    // its last-use time is not refreshed.
                    if (!_states.TryGetValue(hash, out var r))
                    {
                        r = new RuntimeState(controller, it, name);
                        _states.Add(hash, r);
                        r.Enter();
                        if (r.clip == null && r.MoveNext())
                        {
                            if (!_loadings.Contains(r))
                            {
                                _loadings.Add(r);
                            }
                        }
                    }
                }
            }

            internal void Dispose()
            {
                // Only drops the state table; Update calls it once the controller object is gone.
                _states.Clear();
            }
        }

        private class RuntimeState : ICoTask
        {
            private const AssetType ASSET_TYPE = AssetType.Animation;
            private readonly AnimatorOverrideController _controller;
            private readonly string _file;
            private float _prevUseTime;
            private IEnumerator _process;
            private Asset_Animation _asset;
            private bool _done;

            bool ICoTask.isDone => _done;

            /// <summary>
            /// Any state without a clip counts as failed, including one whose load has not finished
            /// yet.
            /// </summary>
            bool ICoTask.error => clip == null;

            string ICoTask.errmsg => $"{_file} load fail";

            public float progress { get; private set; }

            internal AnimationClip clip { get; private set; }

            internal string name { get; }

            /// <summary>
            /// Null when the database has no animation asset for this file; later loads then finish
            /// with no clip.
            /// </summary>
            private void ensure_asset()
            {
                _asset = AssetDB.instance.SelectOne<Asset_Animation>(ASSET_TYPE, _file);
            }

            internal RuntimeState(AnimatorOverrideController ctrl, IAnimClipInfo info)
            {
                _controller = ctrl;
                name = info.GetClipName();
                _file = info.GetFile();
                ensure_asset();
            }

            internal RuntimeState(AnimatorOverrideController ctrl, AssetPtr asset, string clipName)
            {
                _controller = ctrl;
                _file = asset.file;
                name = clipName;
                ensure_asset();
            }

            /// <summary>
            /// Advances a coroutine load one step; when the coroutine finishes it is cleared and
            /// the state is marked done. Returns true while steps remain.
            /// </summary>
            internal bool MoveNext()
            {
                if (_process != null && !_process.MoveNext())
                {
                    _process = null;
                    _done = true;
                }
                return _process != null;
            }

            internal void Enter()
            {
                // Every use refreshes the idle timer, even when the clip is already loaded or
                // still loading.
                _prevUseTime = Time.unscaledTime;
                if (clip != null)
                {
                    return;
                }
                if (_process != null)
                {
                    return;
                }
                if (loadMethod == AssetLoadMethod.Read)
                {
                    load();
                }
                else
                {
                    read();
                }
            }

            private void read()
            {
                read_asset_manager();
            }

            private void read_asset_manager()
            {
                if (_asset == null)
                {
                    return;
                }
                // Blocking read: the clip is set and the state is done before Enter returns.
                var task = _asset.Read(AssetLife.RemoveImmediatorly);
                setup_clip(task.asset);
                _done = true;
            }

            private void load()
            {
                _process = load_asset_manager();
            }

            private IEnumerator load_asset_manager()
            {
                if (_asset == null)
                {
                    yield break;
                }
                var task = _asset.Load(AssetLife.RemoveImmediatorly);
                while (!task.isDone)
                {
                    progress = task.progress;
                    yield return null;
                }

                setup_clip(task.asset);
            }

            private void setup_clip(AnimationClip c)
            {
                clip = c;
                _prevUseTime = Time.unscaledTime;
                
                if (_controller)
                {
                    // Writes the clip into the override slot named after this state's clip name.
                    _controller[name] = clip;
                }
            }

            internal void UnloadRedundant(float now)
            {
                // Never unloads a clip that is still loading or has no asset record.
                if (_process != null || _asset == null || clip == null)
                {
                    return;
                }
                // For example, with a last use at 100: at now 650 the idle time is 550 and the
                // clip stays; at 700 it is unloaded.
                if (now - _prevUseTime < DEAD)
                {
                    return;
                }

                if (_controller)
                {
                    _controller[name] = null;
                }

                // Resetting clip, progress and done lets a later Enter load the clip again.
                _asset.DestroyImmediate();
                clip = null;
                progress = 0;
                _done = false;
            }
        }
    }
}
