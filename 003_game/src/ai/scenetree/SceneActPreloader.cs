/*
 * Preloads the animations a scene behaviour tree will use. It walks the tree and collects a hash
 * for each animation node that plays a clip or sets a trigger, then asks every AnimPreloader_Dll
 * under the entity to preload each hash. Read only starts these requests. Load runs the same work
 * as a coroutine ticked on the main thread, polling until every request reports done, then sets
 * isDone and unregisters itself.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using game.mono.animator;
using pure.behavior;
using pure.ticker;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using System.Collections;
using System;
using game.mono.data;
using game.mono.mono;
using pure.utils.animation;
using Object = UnityEngine.Object;

namespace game.ai.scenetree
{
    public class SceneActPreloader : ITicker
    {
        public bool isDone { get; private set; }
        private IEnumerator _process;
        private IModelEntity _entity;
        private SceneActRoot _root;

        public SceneActPreloader(IModelEntity entity, SceneActRoot root)
        {
            _root = root;
            _entity = entity;
        }

        public SceneActPreloader Load()
        {
            _process = preload();
            EntityManager.mainThread.Add(this);
            return this;
        }

        /// <summary>
        /// Starts the preloads without waiting for them; the pooled set and list are released when
        /// their using blocks end.
        /// </summary>
        public void Read()
        {
            var loaders = _entity.GetComponentsInChildren<AnimPreloader_Dll>();
            if (loaders.Count == 0)
            {
                return;
            }
            using (var animlock = new RecycleSetVO<int>())
            {
                // A set, so a hash used by several nodes is requested once per loader; e.g. 2
                // loaders and 3 distinct hashes give up to 6 requests.
                var animSet = animlock.hashSet;
                _root.Foreach(iter_tree, animSet, true);
                if (animSet.Count == 0)
                {
                    return;
                }
                using (var loaderlock = new RecycleListVO<ICoTask>())
                {
                    var loaderSet = loaderlock.list;
                    for (var k = 0; k < loaders.Count; k++)
                    {
                        var loader = loaders[k];
                        foreach (var hash in animSet)
                        {
                            var task = loader.Preload(hash);
                            if (task != null)
                            {
                                loaderSet.Add(task);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Play actions contribute their clip hash; other actions contribute their parameter only
        /// when it is a trigger.
        /// </summary>
        static void iter_tree(BehaviorTree<SceneInput, SceneOutput> node, ICollection<int> @set)
        {
            if (!(node is SceneAct_Animation action)) return;
            if (action.actionType == AnimatorActionType.Play)
            {
                @set.Add(action.anim);
            }
            else if (action.paramType == AnimatorControllerParameterType.Trigger)
            {
                @set.Add(action.paramName);
            }
        }

        IEnumerator preload()
        {
            var loaders = _entity.GetComponentsInChildren<AnimPreloader_Dll>();
            // With no loaders or no hashes the coroutine ends on its first step, so isDone becomes
            // true on the first tick.
            if (loaders.Count == 0) yield break;
            using (var animlock = new RecycleSetVO<int>())
            {
                var animSet = animlock.hashSet;
                _root.Foreach(iter_tree, animSet, true);
                if (animSet.Count == 0) yield break;
                using (var loaderlock = new RecycleListVO<ICoTask>())
                {
                    var loaders_set = loaderlock.list;
                    for (var k = 0; k < loaders.Count; k++)
                    {
                        var loader = loaders[k];
                        foreach (var hash in animSet)
                        {
                            var task = loader.Preload(hash);
                            if (task != null)
                            {
                                loaders_set.Add(task);
                            }
                        }
                    }
                    
                    // Polls once per tick, and the first unfinished request stops the scan.
                    for (;;)
                    {
                        bool done = true;
                        for (var k = 0; k < loaders_set.Count; k++)
                        {
                            if (!loaders_set[k].isDone)
                            {
                                done = false;
                                break;
                            }
                        }
                        if (done) break;
                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Before Load the process is null, so ticking does nothing and isDone stays false.
        /// </summary>
        public void Tick(double now)
        {
            if (_process != null && !_process.MoveNext())
            {
                isDone = true;
                EntityManager.mainThread.Remove(this);
            }
        }
    }
}
